using System.Collections.Generic;

namespace Janus.Comms
{
    /// <summary>
    /// An HTTP request as the message handler queues it. Headers is the dictionary that it is given,
    /// not a copy, so a header added to it later goes with every request made with it.
    /// </summary>
    internal class HTTPReq
    {
        public string Method { get; set; }
        public string Url { get; set; }
        public Dictionary<string, string> Headers { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// When set, sent in place of Body.
        /// </summary>
        public byte[] Bytes { get; set; }

        public HTTPReq(string method, string url, Dictionary<string, string> headers)
        {
            Method = method;
            Url = url;
            Headers = headers;
        }
    }
}
