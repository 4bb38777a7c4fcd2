/*
 * Drives a Crestron WebSocketClient over a wss URL and exposes it as a CommsInterface. Initialise
 * or ConnectTo only sets the URL and port; Connect then starts an asynchronous connect whose
 * result arrives in ConnectionCallBack. A successful connect raises
 * onConnectionStatusChanged(true) and posts the first ReceiveAsync. After that, ReceiveCallback
 * and SendCallback each post the next one, so reading continues for as long as frames or send
 * completions arrive. Outgoing data is always sent as binary frames, and only while the client
 * reports Connected.
 */
using System;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronWebSocketClient;
using Janus.Debug;
using System.Text;

namespace Janus.Comms
{
    internal class WebSocket : CommsInterface, IDisposable
    {
        private readonly Debug.Debug DBG;

        /// <summary>
        /// Handler fired when the connection status changes.
        /// </summary>
        public event ConnectionStatusChangedEventHandler onConnectionStatusChanged;

        /// <summary>
        /// Handler fired when data is received from the network.
        /// </summary>
        public event ReceivedFromNetworkEventHandler onReceivedFromNetwork;

        /// <summary>
        /// String to build the URL we wish to communicate too.
        /// </summary>
        private string _urlFormat = "wss://{0}{1}";

        /// <summary>
        /// An instance of the websocket.
        /// </summary>
        private WebSocketClient _client;

        /// <summary>
        /// Construct a new instance and setup the websocket.
        /// </summary>
        public WebSocket()
        {
            DBG = new Debug.Debug(this, true);
            // The client is created once here and never replaced, so the members below use _client
            // without a null check.
            _client = new WebSocketClient();

            // Results of the asynchronous connect, send, receive and disconnect calls reach this
            // class only through these four callbacks.
            _client.ReceiveCallBack = new WebSocketClient.WebSocketClientAsyncReceiveCallback(ReceiveCallback);
            _client.SendCallBack = new WebSocketClient.WebSocketClientAsyncSendCallback(SendCallback);
            _client.ConnectionCallBack = new WebSocketClient.WebSocketClientAsyncConnectCallback(ConnectionCallBack);
            _client.DisconnectCallBack = new WebSocketClient.WebSocketClientAsyncDisconnectCallback(DisconnectCallBack);
        }

        /// <summary>
        /// Dispose of the objects and associated resources when required.
        /// </summary>
        public void Dispose()
        {
            if (_client != null)
            {
                // This is the client's synchronous Disconnect, unlike Disconnect() below, which
                // calls DisconnectAsync.
                _client.Disconnect();
            }
        }

        /// <inheritdoc cref="CommsInterface"/>
        public bool SSL
        {
            get
            {
                return _client.SSL;
            }
            set
            {
                _client.SSL = value;
            }
        }

        /// <inheritdoc cref="CommsInterface"/>
        public bool IsConnected
        {
            get
            {
                return _client.Connected;
            }
        }

        /// <inheritdoc cref="CommsInterface"/>
        public int Port
        {
            get
            {
                // The client stores the port as uint; it is converted back to int for the
                // interface.
                return Convert.ToInt32(_client.Port);
            }
        }


        /// <inheritdoc cref="CommsInterface"/>
        [Obsolete("Method1 is deprecated, please use Method2 instead.")]
        public string RemoteAddress
        {
            get
            {
                return "";
            }
        }

        /// <inheritdoc cref="CommsInterface"/>
        [Obsolete("Method1 is deprecated, please use Method2 instead.")]
        public string LocalAddress
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Update the connection status and pass change to event receivers.
        /// </summary>
        /// <param name="status"></param>
        private void _updateConnectionStatus(bool status)
        {
            DBG.d(string.Format("_updateConnectionStatus : {0}", status));
            // Both connect and disconnect outcomes pass through here, so listeners see one boolean
            // per change.
            if (onConnectionStatusChanged != null)
            {
                onConnectionStatusChanged(status);
            }
            
        }

        public void Initialise(string host, int port, string path)
        {
            DBG.i(string.Format("Initialise ip = {0}, Port = {1}, Path={2}", host, port, path));
            // Rejects a null or empty host or path, and then a port of 0, by logging and
            // returning. In that case the client keeps any URL and Port set by an earlier call.
            if(string.IsNullOrEmpty(host) || string.IsNullOrEmpty(path))
            {
                DBG.e(string.Format("IP Address or Path Not set"));
                return;
            }

            if(port == 0)
            {
                DBG.e(string.Format("Port not set"));
                return;
            }
            // Host and path are joined with nothing between them, so the path has to supply any
            // slash. The port is not part of the URL and goes to _client.Port instead.
            string newUrl = string.Format(this._urlFormat, host, path);
            DBG.v(string.Format("Websocket URL = {0}", newUrl));
            _client.URL = newUrl;
            _client.Port = (uint)port;
        }

        [Obsolete("This is deprecated, please use Initialise(String host, int port , String path).")]
        public void Initialise(string host, int port, int bufferSize, string path)
        {
            // bufferSize is accepted but not used.
            this.Initialise(host, port, path);
        }

        /// <inheritdoc cref="CommsInterface"/>
        public void Connect()
        {

            DBG.d("Connect Called");
            // The returned code only says whether the attempt started; success or failure arrives
            // later in ConnectionCallBack.
            WebSocketClient.WEBSOCKET_RESULT_CODES status = _client.ConnectAsync();
            DBG.d(string.Format("Connect() Status : {0}", status.ToString()));
        }

        /// <inheritdoc cref="CommsInterface"/>
        public void ConnectTo(string host, int port, int bufferSize, string path)
        {
            // Only sets the URL and port; Connect must still be called to open the socket.
            Initialise(host, port, path);
        }

        /// <inheritdoc cref="CommsInterface"/>
        public void ConnectTo(string host, int port, string path)
        {
            // Same as the overload above: nothing is opened here.
            Initialise(host, port, path);
        }

        /// <inheritdoc cref="CommsInterface"/>
        public void Disconnect()
        {
            DBG.d("Connect DisconnectSocket");
            // Asynchronous; listeners hear of the result through DisconnectCallBack, and no state
            // object is passed to it.
            _client.DisconnectAsync(null);
            
        }

        /// <inheritdoc cref="CommsInterface"/>
        public void SendData(Byte[] theData)
        {
            // When not connected, the data is dropped with only a debug log, so callers get no
            // error.
            if (_client.Connected)
            {
                DBG.vbin("SendData", theData);
                _client.Send(theData, Convert.ToUInt32(theData.Length), WebSocketClient.WEBSOCKET_PACKET_TYPES.LWS_WS_OPCODE_07__BINARY_FRAME);
            } else
            {
                DBG.d("SendData - Cannot send not connected");
            }
        }

        /// <inheritdoc cref="CommsInterface"/>
        public void SendDataASync(Byte[] theData)
        {
            if (_client.Connected)
            {
                DBG.vbin("SendData", theData);
                // Completion comes back through SendCallback, which also posts a receive.
                WebSocketClient.WEBSOCKET_RESULT_CODES status = _client.SendAsync(theData, Convert.ToUInt32(theData.Length), WebSocketClient.WEBSOCKET_PACKET_TYPES.LWS_WS_OPCODE_07__BINARY_FRAME);
                DBG.d(string.Format("SendDataASync Result - {0}", status));
            }
            else
            {
                DBG.d("SendData - Cannot send not connected");
            }
        }


        /// <summary>
        /// Send a ping frame to the server.
        /// </summary>
        public void SendPing()
        {
            DBG.d("Sending Ping");
            // The payload is the ASCII text "ping" sent in a PING control frame. When not
            // connected nothing is sent, although the debug line above is still written.
            byte[] pingBytes = Encoding.ASCII.GetBytes("ping");
            if (_client.Connected)
            {
                _client.SendAsync(pingBytes, Convert.ToUInt32(pingBytes.Length), WebSocketClient.WEBSOCKET_PACKET_TYPES.LWS_WS_OPCODE_07__PING);
            }
        }

        /// <summary>
        /// Called when data is received in the websocket.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="datalen"></param>
        /// <param name="opcode"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        private int ReceiveCallback(byte[] data, uint datalen, WebSocketClient.WEBSOCKET_PACKET_TYPES opcode, WebSocketClient.WEBSOCKET_RESULT_CODES result)
        {
            DBG.v(string.Format("ReceiveCallback WEBSOCKET_PACKET_TYPES : {0}", opcode));
            DBG.v(string.Format("ReceiveCallback WEBSOCKET_RESULT_CODES : {0}", result));
            try
            {
                // A CLOSE frame starts a disconnect and returns without posting another receive,
                // which ends the read loop.
                if (opcode == WebSocketClient.WEBSOCKET_PACKET_TYPES.LWS_WS_OPCODE_07__CLOSE)
                {
                    Disconnect();
                    return 0;
                }
                // Data is passed on only when the result is success and there is a subscriber.
                // Otherwise the frame is dropped, but the loop still continues below.
                if (onReceivedFromNetwork != null && result == WebSocketClient.WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS)
                {
                    DBG.vbin("ReceiveCallback", data);
                    onReceivedFromNetwork(data);
                    
                }
                
            }
            catch (Exception e)
            {
                Debug.Debug.LogException(e);
                DBG.e(string.Format("ReceiveCallback Exception : {0}", e.ToString()));
                // An exception, such as one thrown by a subscriber, returns -1 and skips the
                // re-post below, so no more frames are read until another ReceiveAsync is posted.
                return -1;
            }

            // Re-arms the read for the next frame, which keeps the receive loop running.
            _client.ReceiveAsync();

            return 0;
        }

        /// <summary>
        /// Called when we are able to send to the websocket.
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private int SendCallback(WebSocketClient.WEBSOCKET_RESULT_CODES result)
        {
            DBG.d(string.Format("SendCallback : {0}", result));
            try
            {
                // A CLOSED send result starts a disconnect, and a receive is still posted
                // afterwards.
                if (WebSocketClient.WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_CLOSED == result)
                {
                    Disconnect();
                }

                // A receive is posted after every send completion, whatever its result.
                _client.ReceiveAsync();
            }
            catch (Exception e)
            {
                Debug.Debug.LogException(e);
                
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Called when we well connected to the websocket.
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private int ConnectionCallBack(WebSocketClient.WEBSOCKET_RESULT_CODES result)
        {
            DBG.d(string.Format("ConnectionCallBack {0}", result));
            // Only a success result counts as connected and starts the receive loop; any other
            // result reports false.
            if(result == WebSocketClient.WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS)
            {
                _updateConnectionStatus(true);
                _client.ReceiveAsync();
            } else
            {
                _updateConnectionStatus(false);
            }
            return 0;
        }

        /// <summary>
        /// Called when we are disconnected from the websocket.
        /// </summary>
        /// <param name="result"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        private int DisconnectCallBack(WebSocketClient.WEBSOCKET_RESULT_CODES result, Object obj)
        {
            DBG.d(string.Format("DisconnectCallBack {0}", result));
            // Only a success result reports disconnected; other results leave listeners without a
            // notification.
            if (result == WebSocketClient.WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS)
            {
                _updateConnectionStatus(false);
            }
            return 0;
        }

    }
}
