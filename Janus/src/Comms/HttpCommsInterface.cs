/*
 * Contract for an HTTP transport: connect, disconnect, send a request with a timeout, and report
 * responses, errors and connection changes by event.
 */
namespace Janus.Comms
{
	public interface HttpCommsInterface
	{		
		event ReceivedFromHTTPEventHandler onReceivedFromServer;        
		event ConnectionStatusChangedEventHandler onConnectionStatusChanged;
		event ErrorFromHTTPEventHandler onReceivedHttpError;

		void Connect();

		void Disconnect();

		bool IsConnected { get; }

		void SendRequest(HTTPReq request, int timeout);
	}
}
