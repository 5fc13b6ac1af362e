// Stands in for the Crestron SIMPL# SDK: an HTTPS request.
using Crestron.SimplSharp.Net.Http;

namespace Crestron.SimplSharp.Net.Https
{
    public class HttpsClientRequest
    {
        public UrlParser Url { get; set; }
        public RequestType RequestType { get; set; }
        public byte[] ContentBytes { get; set; }
        public string ContentString { get; set; }
        public HttpHeader Header { get; private set; }

        public HttpsClientRequest()
        {
            Header = new HttpHeader();
        }
    }
}
