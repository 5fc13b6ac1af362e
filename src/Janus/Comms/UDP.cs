/*
 * Wraps a Crestron UDPServer behind the Socket base type. ConnectTo builds and enables the server
 * and arms an asynchronous receive. Incoming datagrams are copied and passed on through Raise_RX,
 * and sends report their byte counts through Raise_TX. Status changes go out through
 * Raise_SocketStatusChange. ConnectTo must run before the send, receive and disconnect paths,
 * since they use _client.
 */
using System.Linq;
using Crestron.SimplSharp.CrestronSockets;
using Janus.Debug;

namespace Janus.Comms
{
    internal class UDP : Socket
    {
        private Crestron.SimplSharp.CrestronSockets.UDPServer _client;
        private Janus.Debug.Printer myDebugger;

        #region PROPS
        public string DebugSystem { get { return myDebugger.Name; } }
        #endregion

        public UDP()
        {
            myDebugger = Janus.Debug.Manager.CreatePrinter(this);
        }

        #region SOCKET METHODS & PROPS
        /// <summary>
        /// True only once a server exists and Crestron reports its status as connected.
        /// </summary>
        public bool IsConnected { get { return _client != null && _client.ServerStatus == SocketStatus.SOCKET_STATUS_CONNECTED; } }

        public int Port { get { return (_client != null) ? _client.PortNumber : 0; } }

        public string RemoteAddress { get { return (_client != null) ? _client.AddressToAcceptConnectionFrom : "0.0.0.0"; } }

        /// <summary>
        /// Reports the sender of the last datagram received, not an address on this side.
        /// </summary>
        public string LocalAddress { get { return (_client != null) ? _client.IPAddressLastMessageReceivedFrom : "0.0.0.0"; } }

        private void SetLocalEndPoint()
        {
        }

        public override void ConnectTo(string host, int port, int bufferSize)
        {
            myDebugger.PrintLine("Connect to: " + host + ":" + port + " with a buffer of: " + bufferSize + " bytes");            
            _client = new UDPServer(host, port, bufferSize);
            _client.EnableUDPServer();
            _client.ReceiveDataAsync(_onCrestronSocketRecieve);
            // CONNECTED is raised right after the server is enabled, without waiting for any reply
            // from the peer.
            Raise_SocketStatusChange(this, J_SocketStatus.CONNECTED);
        }

        public override void ConnectTo(string host, int port)
        {
            ConnectTo(host, port, DEFAULT_BUFFERSIZE);
        }

        public override void Disconnect()
        {
            myDebugger.PrintLine("Disconnecting: " + RemoteAddress + ":" + Port);
            _client.DisableUDPServer();
            Raise_SocketStatusChange(this, J_SocketStatus.DISCONNECTED);
        }

        public override void SendData(byte[] theData)
        {
            // Stays 0 on any error, so Raise_TX reports 0 bytes for a failed send; a 12-byte send
            // that succeeds reports 12.
            int cnt = 0;
            SocketErrorCodes error = _client.SendData(theData, theData.Length);

            if (error == SocketErrorCodes.SOCKET_OK)
            {
                cnt = theData.Length;
            }
            else
            {
                myDebugger.PrintLine("UDP Error: " + error);
            }

            myDebugger.PrintLine("Synchronous sent " + cnt + " bytes");
            Raise_TX(this, cnt);
        }

        public override void SendDataASync(byte[] theData)
        {
            bool success = true;
            myDebugger.PrintLine("Attempting asynchronous send of " + theData.Length + " bytes");
            SocketErrorCodes error = _client.SendDataAsync(theData, theData.Length, _onCrestronSocketSend);

            // A not-implemented warning counts as success, so only other non-OK codes take the
            // failure path.
            if (error != SocketErrorCodes.SOCKET_OK && SocketErrorCodes.SOCKET_WARNING_NOT_IMPLEMENTED != error)
            {
                success = false;
                myDebugger.PrintLine("Asynchronous send failed " + error);
            }

            if (!success)
            {
                myDebugger.PrintLine("Asynchronous send failed");
                //make the asynchronous callback happen so calling code can cope with this synchronously
                Raise_TX(this, 0);
            }
            //careful not to do anything here as this may be asynchronously called too
        }

        private void _onCrestronSocketRecieve(UDPServer myUDPClient, int numberOfBytesReceived)
        {
            if (numberOfBytesReceived > 0)
            {
                // The buffer can hold more than this datagram, so only the first
                // numberOfBytesReceived bytes are copied before raising RX.
                byte[] reply = myUDPClient.IncomingDataBuffer.Take(numberOfBytesReceived).ToArray();
                Raise_RX(this, reply);
                // Receive is re-armed only after a positive count; a count of zero or less ends
                // the receive loop until ConnectTo runs again.
                myUDPClient.ReceiveDataAsync(_onCrestronSocketRecieve);
            }
        }

        private void _onCrestronSocketSend(UDPServer myUDPClient, int numberOfBytesSent)
        {
            // Driven by Crestron's send completion, so it can arrive after SendDataASync has
            // already returned.
            myDebugger.PrintLine("Asynchronous sent " + numberOfBytesSent + " bytes");
            Raise_TX(this, numberOfBytesSent);
        }

        public override string ToString()
        {
            return (IsConnected) ? LocalAddress + " is connected to " + RemoteAddress + ":" + Port : "Not Connected";
        }
        #endregion
    }
}
