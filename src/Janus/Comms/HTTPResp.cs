/*
 * The answer to an HTTPReq as the onReceivedFromServer listeners receive it: the request, status,
 * headers and body.
 */
using System;
using System.Collections.Generic;

namespace Janus.Comms
{
    internal interface HTTPResp
    {
        HTTPReq Request { get; }
        int StatusCode { get; }
        string StatusMessage { get; }
        Dictionary<String, String> Headers { get; }
        string getBody();
    }
}
