// Stands in for the Crestron SIMPL# SDK: the methods of an HTTPS request.
namespace Crestron.SimplSharp.Net.Https
{
    public enum RequestType { Get, Post, Put }
}
