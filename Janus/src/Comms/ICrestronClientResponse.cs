/*
 * Received HTTP response wrapper: status code, first header, body as bytes or text, and a method
 * that fills a caller-supplied dictionary with the headers.
 */
using System.Collections.Generic;

namespace Janus.Comms
{
	public interface ICrestronClientResponse
	{
		int Code { get; }

		string FirstHeader { get; }

		byte[] ContentBytes { get; }

		string ContentString { get; }

		void GetHeaders(Dictionary<string, string> outHeaders);
	}
}
