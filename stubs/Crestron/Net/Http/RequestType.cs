// Stands in for the Crestron SIMPL# SDK: the methods of a plain HTTP request.
namespace Crestron.SimplSharp.Net.Http
{
    public enum RequestType { Get, Post, Put }
}
