using Crestron.SimplSharp.Net.Http;
using Crestron.SimplSharp.Net.Https;
using Janus.Debug;
using System;
using System.Collections.Generic;

namespace Janus.Comms
{
    /// <summary>
    /// HTTPS client that plugs into HTTPClientBase by building HTTPCrestronRequest objects over a
    /// thin adapter around the Crestron HttpsClient types. The adapter forwards settings to the
    /// underlying client, creates request wrappers through NewRequest, and turns each dispatched
    /// reply into a response wrapper. One adapter is created per HTTPSClient and handed to every
    /// request it creates, so those requests share the same HttpsClient and its settings. If a
    /// dispatch fails, the adapter swaps in a fresh HttpsClient with the same settings before
    /// rethrowing.
    /// </summary>
    internal class HTTPSClient : HTTPClientBase
    {
        private ICrestronClient _client;

        internal HTTPSClient()
            : base()
        {
            _client = new CrestronClientHTTPS();
        }
        protected override HTTPCommsRequest CreateRequest(HTTPReq request)
        {
            // Debug output, credentials and the shared adapter are passed into each new request;
            // the HTTPReq supplies the message itself.
            return new HTTPCrestronRequest(new PrintDebug(this.Debug), Username, Password, _client, request);
        }

        protected class CrestronClientHTTPS : ICrestronClient
        {
            private HttpsClient _client;

            public CrestronClientHTTPS()
            {
                _client = new HttpsClient();
                // Host and peer certificate verification are switched on here, and no setter below
                // changes them.
                _client.HostVerification = true;
                _client.PeerVerification = true;
            }

            /// <summary>
            /// These setters write-only forward to whichever HttpsClient is current, because
            /// Dispatch may replace it.
            /// </summary>
            public string UserName { set { _client.UserName = value; } }
            public string Password { set { _client.Password = value; } }
            public string UserAgent { set { _client.UserAgent = value; } }
            public bool KeepAlive { set { _client.KeepAlive = value; } }
            public string Accept { set { _client.Accept = value; } }
            public int Timeout { set { _client.Timeout = value; } }
            public bool TimeoutEnabled { set { _client.TimeoutEnabled = value; } }

            public ICrestronClientRequest NewRequest()
            {
                return new CrestronClientRequestHTTPS();
            }

            public ICrestronClientResponse Dispatch(ICrestronClientRequest request)
            {
                try
                {
                    // The cast only succeeds for requests created by NewRequest on this adapter
                    // type. Any other ICrestronClientRequest throws inside the try block, which
                    // also triggers the client rebuild below.
                    return new CrestronClientResponseHTTPS(_client.Dispatch(((CrestronClientRequestHTTPS)request).Request));
                }
                catch (Exception e)
                {
                    // On any failure the current HttpsClient is discarded and a new one takes its
                    // place. Every setting, including both verification flags, is copied across,
                    // so the next Dispatch starts on a fresh client with the same configuration.
                    // The exception then still reaches the caller.
                    HttpsClient oldClient = _client;
                    _client = new HttpsClient();
                    _client.UserName = oldClient.UserName;
                    _client.Password = oldClient.Password;
                    _client.UserAgent = oldClient.UserAgent;
                    _client.KeepAlive = oldClient.KeepAlive;
                    _client.Accept = oldClient.Accept;
                    _client.Timeout = oldClient.Timeout;
                    _client.TimeoutEnabled = oldClient.TimeoutEnabled;
                    _client.HostVerification = oldClient.HostVerification;
                    _client.PeerVerification = oldClient.PeerVerification;
                    throw e;
                }
            }
        }

        protected class CrestronClientRequestHTTPS : ICrestronClientRequest
        {
            public readonly HttpsClientRequest Request = new HttpsClientRequest();

            public Crestron.SimplSharp.Net.Http.UrlParser Url { get { return Request.Url; } set { Request.Url = value; } }

            public string RequestType
            {
                set
                {
                    // The match is exact and case-sensitive. "POST" maps to Post and "PUT" maps to
                    // Put; anything else, including "GET", "post" or null, falls through to Get.
                    switch (value)
                    {
                        case HTTPMsg.POST:
                            Request.RequestType = Crestron.SimplSharp.Net.Https.RequestType.Post;
                            break;
                        case HTTPMsg.PUT:
                            Request.RequestType = Crestron.SimplSharp.Net.Https.RequestType.Put;
                            break;
                        case HTTPMsg.GET:
                        default:
                            Request.RequestType = Crestron.SimplSharp.Net.Https.RequestType.Get;
                            break;
                    }
                }
            }
            public byte[] ContentBytes { set { Request.ContentBytes = value; } }
            public string ContentString { set { Request.ContentString = value; } }
            /// <summary>
            /// The content type is written into the request header, not into a separate field.
            /// </summary>
            public string ContentType { set { Request.Header.ContentType = value; } }

            public void SetHeaderValue(string key, string value)
            {
                Request.Header.SetHeaderValue(key, value);
            }
        }

        protected class CrestronClientResponseHTTPS : ICrestronClientResponse
        {
            private HttpsClientResponse _response;

            public CrestronClientResponseHTTPS(HttpsClientResponse response)
            {
                _response = response;
            }

            public int Code { get { return _response.Code; } }
            public string FirstHeader { get { return _response.Header.FirstHeader; } }
            public byte[] ContentBytes { get { return _response.ContentBytes; } }
            public string ContentString { get { return _response.ContentString; } }

            /// <summary>
            /// Entries are written into the caller's dictionary by key, so existing keys are
            /// overwritten. If a name repeats, the later entry wins.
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
