/*
 * The contract between the message handler and HTTP comms: the handler calls Connect, Disconnect
 * and SendRequest, and hears back through three events. HTTPClientBase reports a transport failure
 * on onReceivedHttpError with status code 0.
 */
namespace Janus.Comms
{
    internal delegate void ConnectionStatusChangedHandler(bool connected);
    internal delegate void ReceivedFromServerHandler(HTTPResp response);
    internal delegate void ReceivedHttpErrorHandler(HTTPReq request, int statusCode, string content);

    /// <summary>
    /// The HTTP comms that a MessageHandlerHTTP drives and listens to.
    /// </summary>
    internal interface HttpCommsInterface
    {
        event ConnectionStatusChangedHandler onConnectionStatusChanged;
        event ReceivedFromServerHandler onReceivedFromServer;
        event ReceivedHttpErrorHandler onReceivedHttpError;

        void Connect();
        void Disconnect();
        void SendRequest(HTTPReq request, int timeout);
    }
}
