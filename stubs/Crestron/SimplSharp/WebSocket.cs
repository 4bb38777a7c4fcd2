// Stand-in for Crestron's SIMPL# CrestronWebSocketClient: hands on to System.Net.WebSockets.ClientWebSocket,
// reporting through the caller's callbacks.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace Crestron.SimplSharp.CrestronWebSocketClient
{
    public class WebSocketClient
    {
        public enum WEBSOCKET_RESULT_CODES { WEBSOCKET_CLIENT_SUCCESS, WEBSOCKET_CLIENT_CLOSED, WEBSOCKET_CLIENT_ERROR }

        public enum WEBSOCKET_PACKET_TYPES { LWS_WS_OPCODE_07__TEXT_FRAME, LWS_WS_OPCODE_07__BINARY_FRAME, LWS_WS_OPCODE_07__CLOSE, LWS_WS_OPCODE_07__PING }

        public delegate int WebSocketClientAsyncReceiveCallback(byte[] data, uint dataLength, WEBSOCKET_PACKET_TYPES opcode, WEBSOCKET_RESULT_CODES result);
        public delegate int WebSocketClientAsyncSendCallback(WEBSOCKET_RESULT_CODES result);
        public delegate int WebSocketClientAsyncConnectCallback(WEBSOCKET_RESULT_CODES result);
        public delegate int WebSocketClientAsyncDisconnectCallback(WEBSOCKET_RESULT_CODES result, object userObject);

        private ClientWebSocket _ws;
        private int _receiving;

        public WebSocketClientAsyncReceiveCallback ReceiveCallBack { get; set; }
        public WebSocketClientAsyncSendCallback SendCallBack { get; set; }
        public WebSocketClientAsyncConnectCallback ConnectionCallBack { get; set; }
        public WebSocketClientAsyncDisconnectCallback DisconnectCallBack { get; set; }

        public string URL { get; set; }
        public uint Port { get; set; }
        /// <summary>
        /// The stub never reads SSL, so the scheme of URL alone (ws or wss) decides whether the
        /// connection is encrypted, where Crestron's client uses this flag for that.
        /// </summary>
        public bool SSL { get; set; }

        public bool Connected { get { return _ws != null && _ws.State == WebSocketState.Open; } }

        private static WEBSOCKET_RESULT_CODES ResultOf(Task task)
        {
            return task.IsCompletedSuccessfully ? WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS : WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_ERROR;
        }

        public WEBSOCKET_RESULT_CODES ConnectAsync()
        {
            _ws = new ClientWebSocket();
            _ws.ConnectAsync(new UriBuilder(URL) { Port = (int)Port }.Uri, CancellationToken.None)
                .ContinueWith(t => ConnectionCallBack(ResultOf(t)));
            return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS;
        }

        private Task SendFrame(byte[] data, uint length, WEBSOCKET_PACKET_TYPES type)
        {
            // ClientWebSocket sends its own keep-alive pings.
            if (type == WEBSOCKET_PACKET_TYPES.LWS_WS_OPCODE_07__PING)
                return Task.CompletedTask;
            var kind = type == WEBSOCKET_PACKET_TYPES.LWS_WS_OPCODE_07__TEXT_FRAME ? WebSocketMessageType.Text : WebSocketMessageType.Binary;
            return _ws.SendAsync(new ArraySegment<byte>(data, 0, (int)length), kind, true, CancellationToken.None);
        }

        public WEBSOCKET_RESULT_CODES Send(byte[] data, uint length, WEBSOCKET_PACKET_TYPES type)
        {
            var task = SendFrame(data, length, type);
            try { task.Wait(); }
            catch (Exception) { }
            return ResultOf(task);
        }

        public WEBSOCKET_RESULT_CODES SendAsync(byte[] data, uint length, WEBSOCKET_PACKET_TYPES type)
        {
            SendFrame(data, length, type).ContinueWith(t => SendCallBack(ResultOf(t)));
            return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS;
        }

        /// <summary>Receives one message; a call while one is pending is ignored.</summary>
        public WEBSOCKET_RESULT_CODES ReceiveAsync()
        {
            if (Interlocked.Exchange(ref _receiving, 1) == 0)
                Receive();
            return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS;
        }

        private async void Receive()
        {
            var message = new MemoryStream();
            var buffer = new byte[8192];
            WebSocketReceiveResult result = null;
            try
            {
                do
                {
                    result = await _ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    message.Write(buffer, 0, result.Count);
                } while (!result.EndOfMessage);
            }
            catch (Exception)
            {
                result = null;
            }
            _receiving = 0;
            var type = result == null || result.MessageType == WebSocketMessageType.Close ? WEBSOCKET_PACKET_TYPES.LWS_WS_OPCODE_07__CLOSE
                : result.MessageType == WebSocketMessageType.Text ? WEBSOCKET_PACKET_TYPES.LWS_WS_OPCODE_07__TEXT_FRAME : WEBSOCKET_PACKET_TYPES.LWS_WS_OPCODE_07__BINARY_FRAME;
            ReceiveCallBack(message.ToArray(), (uint)message.Length, type,
                result == null ? WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_CLOSED : WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS);
        }

        private async Task Close()
        {
            if (_ws != null)
                await _ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
        }

        public void Disconnect()
        {
            try { Close().Wait(); }
            catch (Exception) { }
        }

        public WEBSOCKET_RESULT_CODES DisconnectAsync(object userObject)
        {
            Close().ContinueWith(t => DisconnectCallBack(ResultOf(t), userObject));
            return WEBSOCKET_RESULT_CODES.WEBSOCKET_CLIENT_SUCCESS;
        }
    }
}
