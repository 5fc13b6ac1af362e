// Stands in for the Crestron SIMPL# SDK: the state of a socket.
namespace Crestron.SimplSharp.CrestronSockets
{
    public enum SocketStatus { SOCKET_STATUS_NO_CONNECT, SOCKET_STATUS_CONNECTED }
}
