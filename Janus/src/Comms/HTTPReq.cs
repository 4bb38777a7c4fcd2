using System.Collections.Generic;

namespace Janus.Comms
{
	/// <summary>
	/// An HTTP request to send: method, URL, headers and a string or byte body.
	/// </summary>
	public class HTTPReq
	{
		public string Method { get; set; }
		public string Url { get; set; }
		public Dictionary<string, string> Headers { get; set; }
		public string Body { get; set; }
		public byte[] Bytes { get; set; }

		public HTTPReq(string method, string url, Dictionary<string, string> headers)
		{
			Method = method;
			Url = url;
			Headers = headers ?? new Dictionary<string, string>();
		}
	}
}
