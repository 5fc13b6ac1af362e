// Stands in for the Crestron SIMPL# SDK: the URL of a request.
namespace Crestron.SimplSharp.Net.Http
{
    public class UrlParser
    {
        private readonly string _url;

        public UrlParser(string url)
        {
            _url = url;
        }

        public override string ToString()
        {
            return _url;
        }
    }
}
