/*
 * Wraps a Crestron HTTP client response. The constructor copies the status code, first header line
 * and headers, and the body or bytes are read from the wrapped response on each call.
 */
using Crestron.SimplSharp.Net.Http;


namespace Janus.Comms
{
    class HTTPCrestronResponse : HTTPCommsResponse
    {
        protected PrintDebug _debug;
        protected ICrestronClientResponse _httpResp;

        public HTTPCrestronResponse(PrintDebug debug, HTTPCommsRequest req, ICrestronClientResponse httpResp) : base(req)
        {
            _debug = debug;
            _httpResp = httpResp;
            StatusCode = httpResp.Code;
            StatusMessage = httpResp.FirstHeader;
            httpResp.GetHeaders(Headers);
        }

        public override byte[] getBytes()
        {
            return _httpResp.ContentBytes;
        }

        public override string getBody()
        {
            return _httpResp.ContentString;
        }
    }
}
