/*
 * The GET, POST and PUT constants remain in use: the HTTPS request adapter switches on them to
 * choose the request type.
 */
using System.Collections.Generic;

namespace Janus.Comms
{
	/**
	 * This class has been deprecated in favour of HTTPReq
	 */
	internal class HTTPMsg
	{
		public const string GET = "GET";
		public const string POST = "POST";
		public const string PUT = "PUT";

		public string Url { get; set; }
		public string Method { get; set; }
		public Dictionary<string, string> Headers { get; set; }
		public string Data { get; set; }

		[System.Obsolete("Please use HTTPReq and MessageHandlerHTTP instead")]
		public HTTPMsg()
		{
		}
	}
}
