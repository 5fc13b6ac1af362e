using System;
using System.Threading;
using Janus.Debug;

namespace Janus.Comms
{
    /// <summary>
    /// HTTP comms over a platform client that a subclass supplies through CreateRequest. HTTP has
    /// no handshake, so Connect reports connected at once. Each request is sent on a worker thread,
    /// never the caller's, and its answer or its failure comes back as an event.
    /// </summary>
    internal abstract class HTTPClientBase : HttpCommsInterface
    {
        public event ConnectionStatusChangedHandler onConnectionStatusChanged;
        public event ReceivedFromServerHandler onReceivedFromServer;
        public event ReceivedHttpErrorHandler onReceivedHttpError;

        /// <summary>
        /// Credentials for the client, sent with requests that carry no Authorization header.
        /// </summary>
        public string Username { get; set; }
        public string Password { get; set; }

        private Printer _debug;

        protected HTTPClientBase()
        {
            _debug = Manager.CreatePrinter(this);
        }

        protected abstract HTTPCommsRequest CreateRequest(HTTPReq request);

        /// <summary>
        /// A listener that is not null is told of every change of connection status.
        /// </summary>
        public void Initialise(ConnectionStatusChangedHandler listener)
        {
            if (listener != null) onConnectionStatusChanged += listener;
        }

        public void Debug(string message)
        {
            _debug.PrintLine(message);
        }

        public void Connect()
        {
            RaiseConnectionStatusChanged(true);
        }

        public void Disconnect()
        {
            RaiseConnectionStatusChanged(false);
        }

        private void RaiseConnectionStatusChanged(bool connected)
        {
            ConnectionStatusChangedHandler handler = onConnectionStatusChanged;
            if (handler != null) handler(connected);
        }

        /// <summary>
        /// A failure, from the network or from handling the answer, is raised as an HTTP error
        /// with status code 0.
        /// </summary>
        public void SendRequest(HTTPReq request, int timeout)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    HTTPCommsResponse response = CreateRequest(request).send(timeout);
                    ReceivedFromServerHandler handler = onReceivedFromServer;
                    if (handler != null) handler(response);
                }
                catch (Exception e)
                {
                    Debug("SendRequest to " + request.Url + " failed: " + e.Message);
                    ReceivedHttpErrorHandler handler = onReceivedHttpError;
                    if (handler != null) handler(request, 0, e.Message);
                }
            });
        }
    }
}
