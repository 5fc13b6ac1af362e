/*
 * Declares the socket status values and an abstract socket with three events: status change, bytes
 * sent and data received. Each Raise_ method copies its event to a local before the null check, so
 * a handler removed by another thread between the check and the call cannot leave a null delegate
 * to be invoked.
 */
namespace Janus.Comms
{
    internal enum J_SocketStatus { CONNECTED, DISCONNECTED }

    /// <summary>
    /// The base of a socket: a subclass connects and sends, and reports back through the Raise_
    /// methods, each raising the event of the same meaning.
    /// </summary>
    internal abstract class Socket
    {
        /// <summary>
        /// 65536 bytes, which is 64 KiB.
        /// </summary>
        public const int DEFAULT_BUFFERSIZE = 65536;

        public delegate void SocketStatusChangeHandler(Socket socket, J_SocketStatus status);
        public delegate void TXHandler(Socket socket, int numberOfBytesSent);
        public delegate void RXHandler(Socket socket, byte[] data);

        public event SocketStatusChangeHandler onSocketStatusChange;
        public event TXHandler onTX;
        public event RXHandler onRX;

        public abstract void ConnectTo(string host, int port, int bufferSize);
        public abstract void ConnectTo(string host, int port);
        public abstract void Disconnect();
        public abstract void SendData(byte[] theData);
        public abstract void SendDataASync(byte[] theData);

        /// <summary>
        /// The event carries the socket argument it is given, not necessarily this instance.
        /// </summary>
        protected void Raise_SocketStatusChange(Socket socket, J_SocketStatus status)
        {
            SocketStatusChangeHandler handler = onSocketStatusChange;
            if (handler != null) handler(socket, status);
        }

        protected void Raise_TX(Socket socket, int numberOfBytesSent)
        {
            TXHandler handler = onTX;
            if (handler != null) handler(socket, numberOfBytesSent);
        }

        protected void Raise_RX(Socket socket, byte[] data)
        {
            RXHandler handler = onRX;
            if (handler != null) handler(socket, data);
        }
    }
}
