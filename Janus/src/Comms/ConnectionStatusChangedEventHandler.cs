/*
 * Callback signature for connection-state changes, carrying whether the link is now connected.
 */
namespace Janus.Comms
{
	public delegate void ConnectionStatusChangedEventHandler(bool isConnected);
}
