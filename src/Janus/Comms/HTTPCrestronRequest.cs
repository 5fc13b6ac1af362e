/*
 * Builds one Crestron HTTP client request from an HTTPReq, copying its URL, method, body and
 * headers, and dispatches it when send is called. The result comes back wrapped as an
 * HTTPCrestronResponse.
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronIO;
using Crestron.SimplSharp.Net.Http;
using Crestron.SimplSharp.Ssl;
using Crestron.SimplSharpPro;
using Crestron.SimplSharpPro.CrestronThread;

namespace Janus.Comms
{
    class HTTPCrestronRequest : HTTPCommsRequest
    {
        private PrintDebug _debug;
        private ICrestronClient _client;
        private ICrestronClientRequest _request;
        public HTTPCrestronRequest(PrintDebug debug, string username, string password, ICrestronClient client, HTTPReq request) : base(request)
        {
            _debug = debug;
            _client = client;
            client.TimeoutEnabled = true;
            _request = client.NewRequest();
            _request.Url = new UrlParser(request.Url);
            _debug("HTTPCrestronRequest - Parsed URL = " + _request.Url);
            _request.RequestType = request.Method;
            // Raw bytes take priority, and the string body is used only when no bytes are given.
            if (request.Bytes != null)
            {
                _request.ContentBytes = request.Bytes;
            }
            else if (request.Body != null)
            {
                _request.ContentString = request.Body;
            }
            // Client credentials are set only when both are given and the request does not already
            // carry its own Authorization header.
            if (username != null && password != null && !request.Headers.ContainsKey("Authorization"))
            {
                _client.UserName = username;
                _client.Password = password;
            }
            _debug("Request headers:");
            foreach (var keyvalue in request.Headers)
            {
                switch (keyvalue.Key)
                {
                    case "User-Agent":
                        _client.UserAgent = keyvalue.Value;
                        break;
                    case "Content-Type":
                        _request.ContentType = keyvalue.Value;
                        break;
                    case "KeepAlive":
                        _client.KeepAlive = keyvalue.Value == "true";
                        break;
                    case "Accept":
                        _client.Accept = keyvalue.Value;
                        break;
                }
                // The four headers in the switch also set client properties, but every header,
                // including those four, is still copied onto the request.
                _request.SetHeaderValue(keyvalue.Key, keyvalue.Value);
                _debug(keyvalue.Key + ": " + keyvalue.Value);
            }
        }

        public override HTTPCommsResponse send(int timeout)
        {
            if (timeout > 0)
            {
                // Converts milliseconds to whole seconds, rounding to the nearest: 1500 becomes 2
                // and 1499 becomes 1. A timeout of zero or less uses 60 seconds.
                _client.Timeout = (timeout + 500) / 1000;
            }
            else
            {
                _client.Timeout = 60;
            }
            ICrestronClientResponse response = _client.Dispatch(_request);
            return new HTTPCrestronResponse(_debug, this, response);
        }
    }
}
