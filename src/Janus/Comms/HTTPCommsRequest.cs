/*
 * Abstract request/response pair for HTTP exchanges: a request wraps an HTTPReq and send(timeout)
 * produces a response, and the response keeps a back-reference to the request that made it.
 * Subclasses fill in the status, headers and body.
 */
using System;
using System.Collections.Generic;
using Crestron.SimplSharp.Net.Http;
using Janus.Debug;

namespace Janus.Comms
{
	internal abstract class HTTPCommsRequest
	{
		public readonly HTTPReq Request;

        public HTTPCommsRequest(HTTPReq request)
        {
            Request = request;
        }

		public abstract HTTPCommsResponse send (int timeout);
	}

	internal abstract class HTTPCommsResponse : HTTPResp
	{
		/// <summary>
		/// Forwards to the originating request, so it always matches the HTTPReq that was sent.
		/// </summary>
		public HTTPReq Request { get { return CommsRequest.Request; } }
		public readonly HTTPCommsRequest CommsRequest;

		public int StatusCode { get; protected set; }
		public string StatusMessage { get; protected set; }
		public Dictionary<String, String> Headers { get; protected set; }

		public HTTPCommsResponse(HTTPCommsRequest request)
		{
			this.CommsRequest = request;
			// Headers start empty rather than null, so subclasses can add entries directly.
			Headers = new Dictionary<string, string>();
		}

		public abstract byte[] getBytes();
		public abstract string getBody();
	}
}
