// Stands in for the Crestron SIMPL# SDK: a plain HTTP client that sends one request at a time.
namespace Crestron.SimplSharp.Net.Http
{
    public class HttpClient
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string UserAgent { get; set; }
        public bool KeepAlive { get; set; }
        public string Accept { get; set; }
        /// <summary>
        /// Seconds; it holds only while TimeoutEnabled.
        /// </summary>
        public int Timeout { get; set; }
        public bool TimeoutEnabled { get; set; }

        public HttpClientResponse Dispatch(HttpClientRequest request)
        {
            return HttpDispatcher.Send(this, request.RequestType.ToString(), request.Url, request.ContentBytes, request.ContentString, request.Header);
        }
    }
}
