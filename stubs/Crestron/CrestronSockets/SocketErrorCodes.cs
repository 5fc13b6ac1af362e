// Stands in for the Crestron SIMPL# SDK: what a socket call returns.
namespace Crestron.SimplSharp.CrestronSockets
{
    public enum SocketErrorCodes { SOCKET_OK, SOCKET_WARNING_NOT_IMPLEMENTED, SOCKET_OPERATION_FAILED }
}
