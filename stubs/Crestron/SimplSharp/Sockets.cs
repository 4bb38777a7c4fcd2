// Stand-in for Crestron's SIMPL# CrestronSockets: UDPServer hands on to System.Net.Sockets.UdpClient (binds
// the local port, joins the group of a multicast address on the processor's adapter and multicasts through
// it, sends to the address given); SecureTCPClient to
// TcpClient with System.Net.Security.SslStream.
using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Crestron.SimplSharp.CrestronSockets
{
    public enum SocketStatus { SOCKET_STATUS_NO_CONNECT, SOCKET_STATUS_WAITING, SOCKET_STATUS_CONNECTED }

    public enum SocketErrorCodes { SOCKET_OK, SOCKET_OPERATION_PENDING, SOCKET_NOT_CONNECTED }

    public delegate void UDPServerReceiveCallback(UDPServer server, int numberOfBytesReceived);

    public delegate void UDPServerSendCallback(UDPServer server, int numberOfBytesSent);

    public class UDPServer : IDisposable
    {
        private UdpClient _udp;

        public UDPServer(string addressToAcceptConnectionFrom, int portNumber, int bufferSize)
        {
            AddressToAcceptConnectionFrom = addressToAcceptConnectionFrom;
            PortNumber = portNumber;
            IncomingDataBuffer = new byte[bufferSize];
        }

        public string AddressToAcceptConnectionFrom { get; private set; }
        public int PortNumber { get; private set; }
        public byte[] IncomingDataBuffer { get; private set; }
        public string IPAddressLastMessageReceivedFrom { get; private set; } = "0.0.0.0";

        public SocketStatus ServerStatus
        {
            get { return _udp != null ? SocketStatus.SOCKET_STATUS_CONNECTED : SocketStatus.SOCKET_STATUS_NO_CONNECT; }
        }

        private IPEndPoint Remote
        {
            get { return new IPEndPoint(IPAddress.Parse(AddressToAcceptConnectionFrom), PortNumber); }
        }

        public SocketErrorCodes EnableUDPServer()
        {
            _udp = new UdpClient();
            _udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _udp.Client.Bind(new IPEndPoint(IPAddress.Any, PortNumber));
            _udp.EnableBroadcast = true;
            var address = Remote.Address;
            if ((address.GetAddressBytes()[0] & 0xF0) == 0xE0)
            {
                // The processor's adapter is the one with its address setting (127.0.0.1 by default).
                var local = IPAddress.Parse(CrestronEthernetHelper.Address);
                try
                {
                    _udp.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, local.GetAddressBytes());
                    _udp.JoinMulticastGroup(address, local);
                }
                catch (SocketException) { }
            }
            return SocketErrorCodes.SOCKET_OK;
        }

        public void DisableUDPServer()
        {
            if (_udp != null)
                _udp.Close();
            _udp = null;
        }

        public void Dispose() { DisableUDPServer(); }

        public SocketErrorCodes SendData(byte[] data, int length)
        {
            try
            {
                _udp.Send(data, length, Remote);
                return SocketErrorCodes.SOCKET_OK;
            }
            catch (Exception)
            {
                return SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }
        }

        public SocketErrorCodes SendDataAsync(byte[] data, int length, UDPServerSendCallback callback)
        {
            _udp.SendAsync(data, length, Remote).ContinueWith(t => callback(this, t.IsCompletedSuccessfully ? t.Result : 0));
            return SocketErrorCodes.SOCKET_OPERATION_PENDING;
        }

        public SocketErrorCodes ReceiveDataAsync(UDPServerReceiveCallback callback)
        {
            _udp.ReceiveAsync().ContinueWith(t =>
            {
                if (!t.IsCompletedSuccessfully)
                    return;
                IPAddressLastMessageReceivedFrom = t.Result.RemoteEndPoint.Address.ToString();
                int count = Math.Min(t.Result.Buffer.Length, IncomingDataBuffer.Length);
                Array.Copy(t.Result.Buffer, IncomingDataBuffer, count);
                callback(this, count);
            });
            return SocketErrorCodes.SOCKET_OPERATION_PENDING;
        }
    }

    public delegate void SecureTCPClientConnectCallback(SecureTCPClient client);

    public delegate void SecureTCPClientReceiveCallback(SecureTCPClient client, int numberOfBytesReceived);

    public delegate void SecureTCPClientSendCallback(SecureTCPClient client, int numberOfBytesSent);

    public delegate void SecureTCPClientSocketStatusChangeEventHandler(SecureTCPClient client, SocketStatus status);

    public class SecureTCPClient : IDisposable
    {
        private TcpClient _tcp;
        private SslStream _ssl;

        public SecureTCPClient(string addressToConnectTo, int portNumber, int bufferSize)
        {
            AddressClientConnectedTo = addressToConnectTo;
            PortNumber = portNumber;
            IncomingDataBuffer = new byte[bufferSize];
        }

        public string AddressClientConnectedTo { get; private set; }
        public int PortNumber { get; private set; }
        public byte[] IncomingDataBuffer { get; private set; }
        public SocketStatus ClientStatus { get; private set; }

        public event SecureTCPClientSocketStatusChangeEventHandler SocketStatusChange;

        private void SetStatus(SocketStatus status)
        {
            ClientStatus = status;
            if (SocketStatusChange != null)
                SocketStatusChange(this, status);
        }

        public SocketErrorCodes ConnectToServerAsync(SecureTCPClientConnectCallback callback)
        {
            ClientStatus = SocketStatus.SOCKET_STATUS_WAITING;
            Task.Run(() =>
            {
                try
                {
                    _tcp = new TcpClient(AddressClientConnectedTo, PortNumber);
                    _ssl = new SslStream(_tcp.GetStream());
                    _ssl.AuthenticateAsClient(AddressClientConnectedTo);
                    SetStatus(SocketStatus.SOCKET_STATUS_CONNECTED);
                }
                catch (Exception)
                {
                    SetStatus(SocketStatus.SOCKET_STATUS_NO_CONNECT);
                }
                callback(this);
            });
            return SocketErrorCodes.SOCKET_OPERATION_PENDING;
        }

        public void DisconnectFromServer()
        {
            ClientStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
            if (_tcp != null)
                _tcp.Close();
        }

        public void Dispose() { DisconnectFromServer(); }

        public SocketErrorCodes SendData(byte[] data, int length)
        {
            try
            {
                _ssl.Write(data, 0, length);
                return SocketErrorCodes.SOCKET_OK;
            }
            catch (Exception)
            {
                return SocketErrorCodes.SOCKET_NOT_CONNECTED;
            }
        }

        public SocketErrorCodes SendDataAsync(byte[] data, int length, SecureTCPClientSendCallback callback)
        {
            if (ClientStatus != SocketStatus.SOCKET_STATUS_CONNECTED)
                return SocketErrorCodes.SOCKET_NOT_CONNECTED;
            _ssl.WriteAsync(data, 0, length).ContinueWith(t => callback(this, t.IsCompletedSuccessfully ? length : 0));
            return SocketErrorCodes.SOCKET_OK;
        }

        public SocketErrorCodes ReceiveDataAsync(SecureTCPClientReceiveCallback callback)
        {
            _ssl.ReadAsync(IncomingDataBuffer, 0, IncomingDataBuffer.Length).ContinueWith(t =>
            {
                int count = t.IsCompletedSuccessfully ? t.Result : 0;
                if (count <= 0 && ClientStatus == SocketStatus.SOCKET_STATUS_CONNECTED)
                    SetStatus(SocketStatus.SOCKET_STATUS_NO_CONNECT);
                callback(this, count);
            });
            return SocketErrorCodes.SOCKET_OPERATION_PENDING;
        }
    }
}
