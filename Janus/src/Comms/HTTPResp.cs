/*
 * Read-only view of an HTTP response: the request it answers, status code and message, headers,
 * and body as bytes or text.
 */
using System.Collections.Generic;

namespace Janus.Comms
{
	public interface HTTPResp
	{
		HTTPReq Request { get; }

		int StatusCode{get ; }

		string StatusMessage {get ; }

		Dictionary<string, string> Headers {get ; }

		byte[] getBytes ();

		string getBody ();		
	}
}
