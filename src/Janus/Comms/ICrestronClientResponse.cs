/*
 * What Dispatch returns: status code, status line, body as bytes or text, and headers copied into
 * the caller's dictionary.
 */
using System.Collections.Generic;

namespace Janus.Comms
{
    internal interface ICrestronClientResponse
    {
        int Code { get; }
        string FirstHeader { get; }
        byte[] ContentBytes { get; }
        string ContentString { get; }

        void GetHeaders(Dictionary<string, string> outHeaders);
    }
}
