// Stands in for the Crestron SIMPL# SDK: a UDP socket bound to a local port that exchanges
// datagrams with one remote address, over System.Net.Sockets.
using System;
using System.Net;
using System.Net.Sockets;

namespace Crestron.SimplSharp.CrestronSockets
{
    public class UDPServer
    {
        public delegate void UDPServerReceiveDataEventHandler(UDPServer server, int numberOfBytesReceived);
        public delegate void UDPServerSendDataEventHandler(UDPServer server, int numberOfBytesSent);

        private UdpClient _socket;
        private readonly int _bufferSize;

        public int PortNumber { get; private set; }
        public string AddressToAcceptConnectionFrom { get; private set; }
        public string IPAddressLastMessageReceivedFrom { get; private set; }
        public byte[] IncomingDataBuffer { get; private set; }
        public SocketStatus ServerStatus
        {
            get { return _socket != null ? SocketStatus.SOCKET_STATUS_CONNECTED : SocketStatus.SOCKET_STATUS_NO_CONNECT; }
        }

        public UDPServer(string address, int port, int bufferSize)
        {
            AddressToAcceptConnectionFrom = address;
            PortNumber = port;
            _bufferSize = bufferSize;
            IncomingDataBuffer = new byte[bufferSize];
            IPAddressLastMessageReceivedFrom = "0.0.0.0";
        }

        /// <summary>
        /// In this stub EnableUDPServer and DisableUDPServer return nothing, whereas the SIMPL#
        /// UDPServer methods return SocketErrorCodes.
        /// </summary>
        public void EnableUDPServer()
        {
            _socket = new UdpClient(new IPEndPoint(IPAddress.Any, PortNumber));
        }

        public void DisableUDPServer()
        {
            if (_socket != null)
            {
                _socket.Close();
                _socket = null;
            }
        }

        /// <summary>
        /// Arms one receive: the callback comes once, with 0 when the server is disabled.
        /// </summary>
        public void ReceiveDataAsync(UDPServerReceiveDataEventHandler callback)
        {
            UdpClient socket = _socket;
            if (socket == null)
            {
                callback(this, 0);
                return;
            }
            socket.ReceiveAsync().ContinueWith(t =>
            {
                int count = 0;
                if (!t.IsFaulted && !t.IsCanceled)
                {
                    count = Math.Min(t.Result.Buffer.Length, _bufferSize);
                    Array.Copy(t.Result.Buffer, IncomingDataBuffer, count);
                    IPAddressLastMessageReceivedFrom = t.Result.RemoteEndPoint.Address.ToString();
                }
                callback(this, count);
            });
        }

        public SocketErrorCodes SendData(byte[] data, int count)
        {
            try
            {
                if (_socket == null) return SocketErrorCodes.SOCKET_OPERATION_FAILED;
                _socket.Send(data, count, AddressToAcceptConnectionFrom, PortNumber);
                return SocketErrorCodes.SOCKET_OK;
            }
            catch (SocketException)
            {
                return SocketErrorCodes.SOCKET_OPERATION_FAILED;
            }
        }

        public SocketErrorCodes SendDataAsync(byte[] data, int count, UDPServerSendDataEventHandler callback)
        {
            if (_socket == null) return SocketErrorCodes.SOCKET_OPERATION_FAILED;
            _socket.SendAsync(data, count, AddressToAcceptConnectionFrom, PortNumber).ContinueWith(t =>
            {
                callback(this, (t.IsFaulted || t.IsCanceled) ? 0 : t.Result);
            });
            return SocketErrorCodes.SOCKET_OK;
        }
    }
}
