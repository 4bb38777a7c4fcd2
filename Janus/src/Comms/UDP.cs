/*
 * Adapts a Crestron UDPServer to the Socket contract. ConnectTo creates and enables the server,
 * arms an asynchronous receive and reports CONNECTED. Each receive callback copies the bytes,
 * raises DataRX and re-arms itself. A synchronous send raises DataTX at once. An asynchronous send
 * raises DataTX from its callback, or with 0 when it fails immediately. Disconnect disables the
 * server without releasing it; the next ConnectTo or Dispose releases it.
 */
using System.Linq;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronSockets;
using Janus.Debug;

namespace Janus.Comms
{
	sealed class UDP : Socket
	{
		static readonly Janus.Debug.Debug DBG = new Janus.Debug.Debug(typeof(UDP).FullName);

		UDPServer _client;

		public UDP()
		{
		}

		public void Dispose()
		{
			// Disconnect runs first, so DISCONNECTED is raised and the server is disabled before
			// it is disposed.
			Disconnect();
			if (_client != null)
				_client.Dispose();
		}

		public bool IsConnected { get { return _client != null && _client.ServerStatus == SocketStatus.SOCKET_STATUS_CONNECTED; } }

		public int Port { get { return _client != null ? _client.PortNumber : 0; } }

		public string RemoteAddress { get { return _client != null ? _client.AddressToAcceptConnectionFrom : "0.0.0.0"; } }

		public string LocalAddress { get { return _client != null ? _client.IPAddressLastMessageReceivedFrom : "0.0.0.0"; } }

		void SetLocalEndPoint()
		{
		}

		#region Socket connection

		public override void ConnectTo(string host, int port, int bufferSize)
		{
			DBG.d("Connect to: " + host + ":" + port + " with a buffer of: " + bufferSize + " bytes");

			// A second call releases the earlier server before replacing it.
			if (_client != null)
				_client.Dispose();
			_client = new UDPServer(host, port, bufferSize);
			_client.EnableUDPServer();
			_client.ReceiveDataAsync(new UDPServerReceiveCallback(_onCrestronSocketReceive));
			Raise_SocketStatusChange(this, J_SocketStatus.CONNECTED);
		}

		public override void ConnectTo(string host, int port)
		{
			ConnectTo(host, port, DEFAULT_BUFFERSIZE);
		}

		public override void Disconnect()
		{
			DBG.d("Disconnecting: " + RemoteAddress + ":" + Port);
			if (_client != null)
				_client.DisableUDPServer();
			Raise_SocketStatusChange(this, J_SocketStatus.DISCONNECTED);
		}

		#endregion

		#region Socket sending

		public override void SendData(byte[] theData)
		{
			var sentBytes = 0;

			SocketErrorCodes result = _client.SendData(theData, theData.Length);

			// For example, a 10-byte array reports 10 on SOCKET_OK; any other code reports 0.
			if (result == SocketErrorCodes.SOCKET_OK)
				sentBytes = theData.Length;
			else DBG.e("UDP Error: " + result.ToString());

			DBG.d("Synchronous sent " + sentBytes + " bytes");

			Raise_TX(this, sentBytes);
		}

		public override void SendDataASync(byte[] theData)
		{
			var success = true;

			DBG.d("Attempting asynchronous send of " + theData.Length + " bytes");

			SocketErrorCodes result = _client.SendDataAsync(theData, theData.Length, new UDPServerSendCallback(_onCrestronSocketSend));

			// A pending send counts as success, because _onCrestronSocketSend later raises DataTX
			// with the real count.
			if (result != SocketErrorCodes.SOCKET_OK && SocketErrorCodes.SOCKET_OPERATION_PENDING != result)
			{
				success = false;
				DBG.w("Asynchronous send failed " + result);
			}

			if (!success)
			{
				DBG.w("Asynchronous send failed");
				Raise_TX(this, 0);
			}
		}

		#endregion

		void _onCrestronSocketReceive(UDPServer myUDPClient, int numberOfBytesReceived)
		{
			if (numberOfBytesReceived > 0)
			{
				// Only the first numberOfBytesReceived bytes go into a new array, so handlers get
				// exactly that length, and later receives cannot overwrite it.
				var data = myUDPClient.IncomingDataBuffer.Take(numberOfBytesReceived).ToArray();
				Raise_RX(this, data);
				// Receiving is re-armed only after a positive count. A zero or negative count
				// leaves no pending receive until the next ConnectTo.
				myUDPClient.ReceiveDataAsync(new UDPServerReceiveCallback(_onCrestronSocketReceive));
			}
		}

		void _onCrestronSocketSend(UDPServer myUDPClient, int numberOfBytesSent)
		{
			DBG.d("Asynchronous sent " + numberOfBytesSent + " bytes");
			Raise_TX(this, numberOfBytesSent);
		}

		public override string ToString()
		{
			if (IsConnected)
				return LocalAddress + " is connected to " + RemoteAddress + ":" + Port;
			return "Not Connected";
		}
	}
}
