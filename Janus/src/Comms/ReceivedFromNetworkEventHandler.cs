/*
 * Callback signature for delivering bytes received from the network.
 */
namespace Janus.Comms
{
	public delegate void ReceivedFromNetworkEventHandler(byte[] data);
}
