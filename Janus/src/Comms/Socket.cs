/*
 * Defines the base class for byte-stream sockets. Subclasses implement connecting, disconnecting
 * and the two send paths, and report results through three events: status changes, received bytes
 * and sent byte counts. Each event keeps a private delegate field behind its own add and remove
 * accessors and has its own Sync lock. That lock guards subscription changes and is also held
 * while the matching protected Raise method invokes the handlers, so subscribing to and raising
 * one event never overlap.
 */
namespace Janus.Comms
{
	abstract class Socket
	{
		/// <summary>
		/// Buffer size in bytes for callers that pass none; UDP's two-argument ConnectTo forwards
		/// this value.
		/// </summary>
		public const int DEFAULT_BUFFERSIZE = 32000;

		protected Socket()
		{
		}

		public abstract void ConnectTo(string host, int port, int bufferSize);
		public abstract void ConnectTo(string host, int port);
		public abstract void Disconnect();

		public abstract void SendData(byte[] theData);
		public abstract void SendDataASync(byte[] theData);

		/// <summary>
		/// UDP reports only CONNECTED and DISCONNECTED.
		/// </summary>
		public enum J_SocketStatus 
		{ 
			DISCONNECTED,
			CONNECTING,
			CONNECTED
		}

		/* Events */
		public delegate void J_SocketStatusChangeEventHandler(Socket j_Socket, J_SocketStatus status);

		private event J_SocketStatusChangeEventHandler _SocketStatusChange;

		public event J_SocketStatusChangeEventHandler SocketStatusChange
		{
			add
			{
				try
				{
					J_SocketStatusChangeEventHandler_Lock.Lock();
					_SocketStatusChange += value;
				}
				finally
				{
					J_SocketStatusChangeEventHandler_Lock.Unlock();
				}
			}
			remove
			{
				try
				{
					J_SocketStatusChangeEventHandler_Lock.Lock();
					_SocketStatusChange -= value;
				}
				finally
				{
					J_SocketStatusChangeEventHandler_Lock.Unlock();
				}
			}
		}

		/// <summary>
		/// Handlers run synchronously on the raising thread with the status lock held; with no
		/// subscriber the call does nothing.
		/// </summary>
		protected void Raise_SocketStatusChange(Socket j_Socket, J_SocketStatus status)
		{
			try
			{
				J_SocketStatusChangeEventHandler_Lock.Lock();
				if (_SocketStatusChange != null)
					_SocketStatusChange(j_Socket, status);
			}
			finally
			{
				J_SocketStatusChangeEventHandler_Lock.Unlock();
			}
		}

		public delegate void J_SocketRXEventHandler(Socket j_Socket, byte[] theData);

		private event J_SocketRXEventHandler _DataRX;

		public event J_SocketRXEventHandler DataRX
		{
			add
			{
				try
				{
					J_SocketRXEventHandler_Lock.Lock();
					_DataRX += value;
				}
				finally
				{
					J_SocketRXEventHandler_Lock.Unlock();
				}
			}
			remove
			{
				try
				{
					J_SocketRXEventHandler_Lock.Lock();
					_DataRX -= value;
				}
				finally
				{
					J_SocketRXEventHandler_Lock.Unlock();
				}
			}
		}

		/// <summary>
		/// Every handler receives the same array reference.
		/// </summary>
		protected void Raise_RX(Socket j_Socket, byte[] theData)
		{
			try
			{
				J_SocketRXEventHandler_Lock.Lock();
				if (_DataRX != null)
					_DataRX(j_Socket, theData);
			}
			finally
			{
				J_SocketRXEventHandler_Lock.Unlock();
			}
		}

		public delegate void J_SocketTXEventHandler(Socket j_Socket, int numOfBytes);

		private event J_SocketTXEventHandler _DataTX;

		public event J_SocketTXEventHandler DataTX
		{
			add
			{
				try
				{
					J_SocketTXEventHandler_Lock.Lock();
					_DataTX += value;
				}
				finally
				{
					J_SocketTXEventHandler_Lock.Unlock();
				}
			}
			remove
			{
				try
				{
					J_SocketTXEventHandler_Lock.Lock();
					_DataTX -= value;
				}
				finally
				{
					J_SocketTXEventHandler_Lock.Unlock();
				}
			}
		}

		/// <summary>
		/// UDP reports 0 here when a send fails.
		/// </summary>
		protected void Raise_TX(Socket j_Socket, int numOfBytes)
		{
			try
			{
				J_SocketTXEventHandler_Lock.Lock();
				if (_DataTX != null)
					_DataTX(j_Socket, numOfBytes);
			}
			finally
			{
				J_SocketTXEventHandler_Lock.Unlock();
			}
		}

		/// <summary>
		/// There is one Sync per event, so a slow RX handler holds only the RX lock and does not
		/// block status or TX subscribers.
		/// </summary>
		private Janus.Utils.Sync J_SocketStatusChangeEventHandler_Lock = new Janus.Utils.Sync();

		private Janus.Utils.Sync J_SocketRXEventHandler_Lock = new Janus.Utils.Sync();

		private Janus.Utils.Sync J_SocketTXEventHandler_Lock = new Janus.Utils.Sync();
	}
}
