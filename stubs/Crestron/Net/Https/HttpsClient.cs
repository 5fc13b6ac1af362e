// Stands in for the Crestron SIMPL# SDK: the HTTPS client, the plain client's settings sent
// through the same code. System.Net.Http always verifies the host and its certificate.
namespace Crestron.SimplSharp.Net.Https
{
    public class HttpsClient : Crestron.SimplSharp.Net.Http.HttpClient
    {
        public bool HostVerification { get; set; }
        public bool PeerVerification { get; set; }

        public HttpsClientResponse Dispatch(HttpsClientRequest request)
        {
            return new HttpsClientResponse(Crestron.SimplSharp.Net.Http.HttpDispatcher.Send(this, request.RequestType.ToString(), request.Url, request.ContentBytes, request.ContentString, request.Header));
        }
    }
}
