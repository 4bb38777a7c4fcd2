/*
 * Wraps a Crestron SecureTCPClient as a secure TCP client and reports its traffic both through the
 * inherited Raise_ methods and through the CommsInterface events. Initialise stores the endpoint.
 * Connect creates the client on first use and starts an asynchronous connect, and every later
 * state change arrives in _onCrestronSocketChange. That handler maps the Crestron status to
 * J_SocketStatus and drops the client on any status other than connected or waiting. On connect it
 * starts the receive loop in _onCrestronSocketReceive, which posts a new read after each chunk.
 * The _client field is the shared state: it is null before the first connect and again after a
 * drop.
 */
using Crestron.SimplSharp;
using Janus.Utils;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Crestron.SimplSharp.CrestronWebSocketClient;
using Janus.Debug;
using CrestronSockets = Crestron.SimplSharp.CrestronSockets;


namespace Janus.Comms
{
    internal class SSLSocketClient :Socket, SocketClient, CommsInterface, IDisposable
    {
        protected readonly Debug.Debug DBG;

        /// <summary>
        /// Connection status changed eventHandler.
        /// </summary>
        public event ConnectionStatusChangedEventHandler onConnectionStatusChanged;

        /// <summary>
        /// ReceivedFromNetwork eventHandler.
        /// </summary>
        public event ReceivedFromNetworkEventHandler onReceivedFromNetwork;

        /// <summary>
        /// Null until the first Connect or ConnectTo, and set back to null by
        /// _onCrestronSocketChange when the socket drops. IsConnected, Port, RemoteAddress and
        /// Connect all branch on that.
        /// </summary>
        private CrestronSockets.SecureTCPClient _client = null;
        private string _host;
        private int _port;
        private int _bufferSize; 

        private static CrestronSockets.SecureTCPClientConnectCallback connectCallback;
        private static CrestronSockets.SecureTCPClientConnectCallback connectCallbackASync;
        private static CrestronSockets.SecureTCPClientConnectCallback receiveCallback;

        /// <summary>
        /// Contruct a new single socket client.
        /// </summary>
        public SSLSocketClient() 
        {
            DBG = new Debug.Debug(this, true);
        }

        /// <summary>
        /// Apply the configuration to the communications. 
        /// </summary>
        /// <param name="host">The remote host.</param>
        /// <param name="port">The port number to connect too.</param>
        /// <param name="bufferSize">The maximum buffer size.</param>
        public void Initialise(string host, int port, int bufferSize)
        {
            // Only stores the values; nothing is opened until Connect. A client that already
            // exists keeps the endpoint it was built with.
            _host = host;
            _port = port;
            _bufferSize = bufferSize;
        }

        /// <summary>
        /// Dispose of comms object when required to do so.
        /// </summary>
        public void Dispose()
        {
            
            // Disconnects before disposing, but the field stays set and the status handler stays
            // subscribed.
            if (_client != null)
            {
                _client.DisconnectFromServer();
                _client.Dispose();
            }
            
        }

        /// <inheritdoc/>
        public bool IsConnected
        {
            get
            {
                // True only while a client exists and reports SOCKET_STATUS_CONNECTED, so a client
                // that is still waiting to connect reads as not connected.
                return _client != null && _client.ClientStatus == CrestronSockets.SocketStatus.SOCKET_STATUS_CONNECTED;
            }
        }

        /// <inheritdoc/>
        public int Port
        {
            get
            {
                if (_client != null)
                {
                    return _client.PortNumber;
                }
                else 
                {
                    return 0;
                }
                
            }
        }

        /// <inheritdoc/>
        public string RemoteAddress
        {
            get
            {
                if (_client != null)
                {
                    return _client.AddressClientConnectedTo;
                } else
                {
                    return "0.0.0.0";
                }
            }
        }

        /// <inheritdoc/>
        public string LocalAddress
        {
            get
            {
                // A fixed string, not read from the client, so ToString always shows it as the
                // local side.
                return "1.2.3.4";
            }
        }

        public void Connect()
        {

            // The client is created from the values stored by Initialise when there is none (first
            // call, or after the socket dropped); later calls reuse it.
            if (_client == null)
            {
                ConnectTo(_host, _port, _bufferSize);
                return;
            }
            //Ignore error if already attempting to connect
            _client.ConnectToServerAsync((o) => { });
        }

        /// <inheritdoc/>
        public override void ConnectTo(String host, Int32 port, Int32 bufferSize)
        {
            DBG.d("SSL Connect to: " + host + ":" + port + " with a buffer of: " + bufferSize + " bytes");
            // A new client uses the given host, port and buffer size. When a client already exists
            // these arguments are only logged, and the old endpoint is reconnected.
            if (_client == null)
            {
                _client = new CrestronSockets.SecureTCPClient(host, port, bufferSize);
                // The status handler is attached before any connect call, so the first CONNECTED
                // or WAITING change reaches _onCrestronSocketChange.
                _client.SocketStatusChange += _onCrestronSocketChange;
                
                //Switch to the async callback.
                _client.DisconnectFromServer();
                // The callback does nothing; the outcome is seen only through SocketStatusChange.
                _client.ConnectToServerAsync((o) => { });
            }
            else
            {
                //Switch to the async callback.
                _client.DisconnectFromServer();
                _client.ConnectToServerAsync((o) => { });
            }
        }

        /// <inheritdoc/>
        public override void ConnectTo(String host, Int32 port)
        {
            // Uses the inherited DEFAULT_BUFFERSIZE as the client buffer size.
            ConnectTo(host, port, DEFAULT_BUFFERSIZE);
        }

        /// <inheritdoc/>
        public override void Disconnect()
        {
            DBG.d("Disconnecting: " + RemoteAddress + ":" + Port);
            // Listeners are told DISCONNECTED below directly, whatever the client later reports.
            // The client object is kept, so a later Connect reuses it through
            // ConnectToServerAsync.
            if (_client != null)
            {
                _client.DisconnectFromServer();
            }

            // Update the socket status and proxy the close to any bound listeners.
            Raise_SocketStatusChange(this, J_SocketStatus.DISCONNECTED);

            if(onConnectionStatusChanged != null)
            {
                onConnectionStatusChanged(false);
            }
        }

        /// <inheritdoc/>
        public override void SendData(Byte[] theData)
        {
            // sent stays 0 unless the send returns SOCKET_OK, so Raise_TX reports either the full
            // length or zero, never a partial count. For example, a failed 10-byte send reports 0.
            Int32 sent = 0;
            DBG.d("Attempting synchronous send of " + theData.Length + " bytes");
            CrestronSockets.SocketErrorCodes sendResult = _client.SendData(theData, theData.Length);
            if (sendResult == CrestronSockets.SocketErrorCodes.SOCKET_OK)
            {
                sent = theData.Length;
            } else
            {
                DBG.w(string.Format("Synchronous send error {0}", sendResult));
            }
            DBG.d("Synchronous sent " + sent + " bytes");
            Raise_TX(this, sent);
        }

        /// <inheritdoc/>
        public override void SendDataASync(Byte[] theData)
        {
            // Only an immediate failure is reported here, as zero bytes. An accepted send is
            // reported later by _onCrestronSocketSend with the count the socket gives.
            bool result = true;

            DBG.d("Attempting asynchronous send of " + theData.Length + " bytes");
            CrestronSockets.SocketErrorCodes sendResult = _client.SendDataAsync(theData, theData.Length, _onCrestronSocketSend);
            if (sendResult != CrestronSockets.SocketErrorCodes.SOCKET_OK)
            {
                result = false;
            }

            if (!result)
            {
                DBG.d("Asynchronous send failed");
                Raise_TX(this, 0);
            }
        }

        private void _onCrestronSocketChange(CrestronSockets.SecureTCPClient myTCPClient, CrestronSockets.SocketStatus clientSocketStatus)
        {
            // Only CONNECTED sets this, so onConnectionStatusChanged receives false for WAITING as
            // well as for every drop.
            bool connectedChanged = false;
            J_SocketStatus socketStatus;
                
            DBG.d("_onCrestronSocketChange() - " + clientSocketStatus);
            switch (clientSocketStatus)
            {
                case CrestronSockets.SocketStatus.SOCKET_STATUS_CONNECTED:
                    socketStatus = J_SocketStatus.CONNECTED;
                    connectedChanged = true;
                    break;
                case CrestronSockets.SocketStatus.SOCKET_STATUS_WAITING:
                    // WAITING maps to CONNECTING and keeps the client, unlike the default branch.
                    socketStatus = J_SocketStatus.CONNECTING;
                    break;
                default:
                    socketStatus = J_SocketStatus.DISCONNECTED;
                    // The client is disposed on any other status and dropped, so a later Connect
                    // creates a new one.
                    _client.Dispose();
                    _client = null;
                    break;
            }

            // Update the socket status and proxy the close to any bound listeners.
            Raise_SocketStatusChange(this, socketStatus);

            if (onConnectionStatusChanged != null)
            {
                onConnectionStatusChanged(connectedChanged);
            }


            //Notify about receive state
            if (J_SocketStatus.CONNECTED == socketStatus)
            {
                //Wait for more data
                _client.ReceiveDataAsync(_onCrestronSocketReceive);
            }

        }

        private void _onCrestronSocketReceive(CrestronSockets.SecureTCPClient myTCPClient, int numberOfBytesReceived)
        {
            DBG.d("_onCrestronSocketReceive() - " + numberOfBytesReceived);
            // A count of zero or less posts no new read, so the receive loop stops until the next
            // CONNECTED status starts it again.
            if (numberOfBytesReceived > 0)
            {
                // Copies only the first numberOfBytesReceived bytes of the client's incoming
                // buffer. For a 5-byte read into a 4096-byte buffer, data has length 5.
                Byte[] data = myTCPClient.IncomingDataBuffer.Take(numberOfBytesReceived).ToArray();

                // Exceptions thrown by listeners are logged and swallowed, so the next read is
                // still posted below.
                try
                {
                    Raise_RX(this, data);
                    if (onReceivedFromNetwork != null)
                    {
                        onReceivedFromNetwork(data);
                    }
                }
                catch (Exception e)
                {
                    Debug.Debug.LogException(e);
                    DBG.e("Raise ex: " + e.ToString());
                }

                //Get ready for more data
                myTCPClient.ReceiveDataAsync(_onCrestronSocketReceive);
            }
        }

        private void _onCrestronSocketSend(CrestronSockets.SecureTCPClient myTCPClient, int numberOfBytesSent)
        {
            DBG.d("Asynchronous sent " + numberOfBytesSent + " bytes");
            // Completes a send started by SendDataASync, passing on the byte count the socket
            // reports.
            Raise_TX(this, numberOfBytesSent);
        }

        /// <inheritdoc/>
        public override String ToString()
        {
            // Uses IsConnected, so a client that exists but is still connecting prints "Not
            // Connected".
            if (IsConnected)
            {
                return (LocalAddress + " is connected to " + RemoteAddress + ":" + Port);
            }
            else
            {
                return "Not Connected";
            }
        }

    }
}
