/*
 * Contract for an object that handles a server-side HTTP request from its event arguments.
 */
using Crestron.SimplSharp.Net.Http;

namespace Janus.Comms
{
	public interface IServerRequestHandler
	{        
		void HandleResponse(OnHttpRequestArgs e);
	}
}
