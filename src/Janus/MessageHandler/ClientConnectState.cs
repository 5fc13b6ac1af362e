/*
 * Each value equals a MessageHandlerBase constant, so the two convert by cast without losing
 * meaning.
 */
namespace Janus.MessageHandler
{
    internal enum ClientConnectState
    {
        DISCONNECTED = MessageHandlerBase.NOT_CONNECTED,
        CONNECTED = MessageHandlerBase.CONNECTED
    }
}
