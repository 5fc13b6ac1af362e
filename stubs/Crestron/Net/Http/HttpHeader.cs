// Stands in for the Crestron SIMPL# SDK: the headers of a request or a response.
using System.Collections;
using System.Collections.Generic;

namespace Crestron.SimplSharp.Net.Http
{
    public class HttpHeader : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        /// <summary>
        /// The status line of a response, e.g. "HTTP/1.1 200 OK".
        /// </summary>
        public string FirstHeader { get; internal set; }

        public string ContentType
        {
            get { string value; return _values.TryGetValue("Content-Type", out value) ? value : null; }
            set { SetHeaderValue("Content-Type", value); }
        }

        public void SetHeaderValue(string name, string value)
        {
            _values[name] = value;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
