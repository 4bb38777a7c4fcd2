/*
 * Callback signature for a failed HTTP exchange, giving the request, status code and body text.
 */
namespace Janus.Comms
{
	public delegate void ErrorFromHTTPEventHandler (HTTPReq request, int statusCode, string content);
}
