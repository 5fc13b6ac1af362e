// Stands in for the Crestron SIMPL# SDK: a plain HTTP request.
namespace Crestron.SimplSharp.Net.Http
{
    public class HttpClientRequest
    {
        public UrlParser Url { get; set; }
        public RequestType RequestType { get; set; }
        public byte[] ContentBytes { get; set; }
        public string ContentString { get; set; }
        public HttpHeader Header { get; private set; }

        public HttpClientRequest()
        {
            Header = new HttpHeader();
        }
    }
}
