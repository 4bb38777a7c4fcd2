/*
 * Internal HTTP client wrapper with write-only settings for credentials, user agent, keep-alive,
 * accept and timeout, plus creating requests and dispatching each one to get a response.
 */
using Crestron.SimplSharp.Net.Http;

namespace Janus.Comms
{
	internal interface ICrestronClient
	{
		string UserName { set; }

		string Password { set; }

		string UserAgent { set; }

		bool KeepAlive { set; }

		string Accept { set; }

		int Timeout { set; }

		bool TimeoutEnabled { set; }

		ICrestronClientRequest NewRequest();

		ICrestronClientResponse Dispatch(ICrestronClientRequest request);
	}
}
