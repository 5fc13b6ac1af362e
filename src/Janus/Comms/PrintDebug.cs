/*
 * A sink for debug text; HTTPClient passes its own Debug method as one.
 */
namespace Janus.Comms
{
    internal delegate void PrintDebug(string message);
}
