/*
 * Callback signature for delivering a received HTTP response.
 */
namespace Janus.Comms
{
	public delegate void ReceivedFromHTTPEventHandler (HTTPResp response);
}
