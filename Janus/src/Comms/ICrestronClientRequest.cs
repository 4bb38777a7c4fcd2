/*
 * Outgoing HTTP request wrapper: URL, method, body as bytes or text, content type and single
 * header values.
 */
using Crestron.SimplSharp.Net.Http;

namespace Janus.Comms
{
	public interface ICrestronClientRequest
	{
		UrlParser Url { get; set; }

		string RequestType { set; }

		byte[] ContentBytes { set; }

		string ContentString { set; }

		string ContentType { set; }

		void SetHeaderValue(string key, string value);
	}
}
