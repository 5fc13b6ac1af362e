// Stands in for the Crestron SIMPL# SDK: the answer to an HTTPS request.
using Crestron.SimplSharp.Net.Http;

namespace Crestron.SimplSharp.Net.Https
{
    public class HttpsClientResponse : HttpClientResponse
    {
        internal HttpsClientResponse(HttpClientResponse response)
            : base(response)
        {
        }
    }
}
