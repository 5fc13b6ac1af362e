/*
 * The request half of the platform client: NewRequest makes one, the caller fills in URL, method,
 * body and headers, and Dispatch sends it.
 */
using Crestron.SimplSharp.Net.Http;

namespace Janus.Comms
{
    internal interface ICrestronClientRequest
    {
        UrlParser Url { get; set; }
        /// <summary>
        /// One of HTTPMsg.GET, POST or PUT.
        /// </summary>
        string RequestType { set; }
        byte[] ContentBytes { set; }
        string ContentString { set; }
        string ContentType { set; }

        void SetHeaderValue(string key, string value);
    }
}
