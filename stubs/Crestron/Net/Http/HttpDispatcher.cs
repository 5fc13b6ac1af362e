// Stands in for the Crestron SIMPL# SDK: the sending code that the HTTP and HTTPS clients share,
// handed on to System.Net.Http. Cookies and redirects are left to the caller.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;

namespace Crestron.SimplSharp.Net.Http
{
    internal static class HttpDispatcher
    {
        private static readonly System.Net.Http.HttpClient Network = new System.Net.Http.HttpClient(
            new HttpClientHandler { UseCookies = false, AllowAutoRedirect = false }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        /// <summary>
        /// Sends synchronously; a failure or an expired timeout is thrown to the caller.
        /// </summary>
        internal static HttpClientResponse Send(HttpClient client, string method, UrlParser url, byte[] contentBytes, string contentString, HttpHeader header)
        {
            HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method.ToUpperInvariant()), url.ToString());
            if (contentBytes == null && contentString != null)
            {
                contentBytes = Encoding.UTF8.GetBytes(contentString);
            }
            if (contentBytes != null)
            {
                message.Content = new ByteArrayContent(contentBytes);
            }
            if (client.UserName != null && client.Password != null)
            {
                message.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(client.UserName + ":" + client.Password)));
            }
            message.Headers.ConnectionClose = !client.KeepAlive;
            foreach (KeyValuePair<string, string> h in header)
            {
                // A header that belongs to neither the request nor its content is left off.
                if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value) && message.Content != null)
                {
                    message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            }
            if (client.UserAgent != null && !message.Headers.Contains("User-Agent"))
            {
                message.Headers.TryAddWithoutValidation("User-Agent", client.UserAgent);
            }
            if (client.Accept != null && !message.Headers.Contains("Accept"))
            {
                message.Headers.TryAddWithoutValidation("Accept", client.Accept);
            }

            using (CancellationTokenSource timeout = new CancellationTokenSource())
            {
                if (client.TimeoutEnabled && client.Timeout > 0)
                {
                    timeout.CancelAfter(TimeSpan.FromSeconds(client.Timeout));
                }
                using (HttpResponseMessage answer = Network.Send(message, timeout.Token))
                {
                    HttpHeader answerHeader = new HttpHeader();
                    answerHeader.FirstHeader = "HTTP/" + answer.Version + " " + (int)answer.StatusCode + " " + answer.ReasonPhrase;
                    foreach (KeyValuePair<string, IEnumerable<string>> h in answer.Headers)
                    {
                        answerHeader.SetHeaderValue(h.Key, string.Join(", ", h.Value));
                    }
                    foreach (KeyValuePair<string, IEnumerable<string>> h in answer.Content.Headers)
                    {
                        answerHeader.SetHeaderValue(h.Key, string.Join(", ", h.Value));
                    }
                    byte[] body = answer.Content.ReadAsByteArrayAsync(timeout.Token).GetAwaiter().GetResult();
                    return new HttpClientResponse((int)answer.StatusCode, answerHeader, body);
                }
            }
        }
    }
}
