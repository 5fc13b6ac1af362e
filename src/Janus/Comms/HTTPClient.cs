/*
 * Connects the platform HttpClient to HTTPClientBase. Each queued HTTPReq is handed to
 * HTTPCrestronRequest together with this object's credentials, its debug printer and one shared
 * CrestronClientHTTP. The request and response classes here adapt the platform request and
 * response to the ICrestronClient interfaces. When a dispatch fails, the inner client is rebuilt
 * with the same settings and the exception is rethrown, so HTTPClientBase.SendRequest reports it
 * as an HTTP error with status 0.
 */
using Crestron.SimplSharp.Net.Http;
using System;
using System.Collections.Generic;

namespace Janus.Comms
{
    /// <summary>
    /// The plain-HTTP counterpart of HTTPSClient, over the platform HttpClient.
    /// </summary>
    internal class HTTPClient : HTTPClientBase
    {
        /// <summary>
        /// Made once in the constructor and passed to every request this object creates. Settings
        /// written through it therefore carry over to later requests, even after a failed dispatch
        /// has replaced the inner client.
        /// </summary>
        private ICrestronClient _client;

        internal HTTPClient()
            : base()
        {
            _client = new CrestronClientHTTP();
        }
        /// <summary>
        /// Username and Password are read each time a request is built, so a change applies from
        /// the next request. Wrapping this.Debug as a PrintDebug routes the request's debug text
        /// through this object's printer.
        /// </summary>
        protected override HTTPCommsRequest CreateRequest(HTTPReq request)
        {
            return new HTTPCrestronRequest(new PrintDebug(this.Debug), Username, Password, _client, request);
        }

        /// <summary>
        /// The properties have setters only and write straight through to the inner HttpClient.
        /// That client holds the only copy of the settings, which is why Dispatch reads them back
        /// from the old client when it replaces it.
        /// </summary>
        protected class CrestronClientHTTP : ICrestronClient
        {
            private HttpClient _client;

            public CrestronClientHTTP()
            {
                _client = new HttpClient();
            }

            public string UserName { set { _client.UserName = value; } }
            public string Password { set { _client.Password = value; } }
            public string UserAgent { set { _client.UserAgent = value; } }
            public bool KeepAlive { set { _client.KeepAlive = value; } }
            public string Accept { set { _client.Accept = value; } }
            public int Timeout { set { _client.Timeout = value; } }
            public bool TimeoutEnabled { set { _client.TimeoutEnabled = value; } }

            /// <summary>
            /// A fresh request wrapper each time; nothing ties it to the client until it is passed
            /// to Dispatch.
            /// </summary>
            public ICrestronClientRequest NewRequest()
            {
                return new CrestronClientRequestHTTP();
            }

            /// <summary>
            /// The cast sits inside the try. A request of any other ICrestronClientRequest type
            /// throws there, which also leads to the client being replaced before the exception
            /// goes on.
            /// </summary>
            public ICrestronClientResponse Dispatch(ICrestronClientRequest request)
            {
                try
                {
                    return new CrestronClientResponseHTTP(_client.Dispatch(((CrestronClientRequestHTTP)request).Request));
                }
                catch (Exception)
                {
                    // A failed client is replaced by a new one with the same settings.
                    HttpClient oldClient = _client;
                    _client = new HttpClient();
                    _client.UserName = oldClient.UserName;
                    _client.Password = oldClient.Password;
                    _client.UserAgent = oldClient.UserAgent;
                    _client.KeepAlive = oldClient.KeepAlive;
                    _client.Accept = oldClient.Accept;
                    _client.Timeout = oldClient.Timeout;
                    _client.TimeoutEnabled = oldClient.TimeoutEnabled;
                    // The original exception goes on to the caller with its stack intact; the next
                    // Dispatch uses the fresh client.
                    throw;
                }
            }
        }

        protected class CrestronClientRequestHTTP : ICrestronClientRequest
        {
            public readonly HttpClientRequest Request = new HttpClientRequest();

            public UrlParser Url { get { return Request.Url; } set { Request.Url = value; } }

            /// <summary>
            /// Maps the message name to the platform enum; anything other than POST or PUT, null
            /// included, is sent as GET.
            /// </summary>
            public string RequestType
            {
                set
                {
                    switch (value)
                    {
                        case HTTPMsg.POST:
                            Request.RequestType = Crestron.SimplSharp.Net.Http.RequestType.Post;
                            break;
                        case HTTPMsg.PUT:
                            Request.RequestType = Crestron.SimplSharp.Net.Http.RequestType.Put;
                            break;
                        case HTTPMsg.GET:
                        // Example: a value of "DELETE" lands here and is sent as a GET.
                        default:
                            Request.RequestType = Crestron.SimplSharp.Net.Http.RequestType.Get;
                            break;
                    }
                }
            }
            public byte[] ContentBytes { set { Request.ContentBytes = value; } }
            public string ContentString { set { Request.ContentString = value; } }
            /// <summary>
            /// Content type is written into the request header, not set on the body.
            /// </summary>
            public string ContentType { set { Request.Header.ContentType = value; } }

            public void SetHeaderValue(string key, string value)
            {
                Request.Header.SetHeaderValue(key, value);
            }
        }

        protected class CrestronClientResponseHTTP : ICrestronClientResponse
        {
            private HttpClientResponse _response;

            /// <summary>
            /// The response is wrapped, not copied; each getter reads from it on every call.
            /// </summary>
            public CrestronClientResponseHTTP(HttpClientResponse response)
            {
                _response = response;
            }

            public int Code { get { return _response.Code; } }
            public string FirstHeader { get { return _response.Header.FirstHeader; } }
            public byte[] ContentBytes { get { return _response.ContentBytes; } }
            public string ContentString { get { return _response.ContentString; } }

            /// <summary>
            /// Each header is written into the caller's dictionary. A key already there is
            /// overwritten, and other keys are kept because the dictionary is not cleared first.
            /// </summary>
            public void GetHeaders(Dictionary<string, string> outHeaders)
            {
                foreach (KeyValuePair<string, string> h in _response.Header)
                {
                    outHeaders[h.Key] = h.Value;
                }
            }
        }
    }
}
