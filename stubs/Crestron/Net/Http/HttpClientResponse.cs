// Stands in for the Crestron SIMPL# SDK: the answer to a request.
using System.Text;

namespace Crestron.SimplSharp.Net.Http
{
    public class HttpClientResponse
    {
        public int Code { get; private set; }
        public HttpHeader Header { get; private set; }
        public byte[] ContentBytes { get; private set; }
        public string ContentString { get { return Encoding.UTF8.GetString(ContentBytes); } }

        internal HttpClientResponse(int code, HttpHeader header, byte[] contentBytes)
        {
            Code = code;
            Header = header;
            ContentBytes = contentBytes;
        }

        protected HttpClientResponse(HttpClientResponse response)
            : this(response.Code, response.Header, response.ContentBytes)
        {
        }
    }
}
