/*
 * Contract for a byte-based network link: connect, disconnect, send bytes, and report received
 * data and connection changes by event.
 */
using System;

namespace Janus.Comms
{
	public interface CommsInterface : IDisposable
	{
		event ReceivedFromNetworkEventHandler onReceivedFromNetwork;
		event ConnectionStatusChangedEventHandler onConnectionStatusChanged;

		void Connect();

		void Disconnect();

		bool IsConnected
		{
			get;
		}

		void SendData(byte[] data);
	}
}
