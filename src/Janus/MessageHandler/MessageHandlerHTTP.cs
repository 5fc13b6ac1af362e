/*
 * Adapts the message queue of MessageHandlerBase to an HttpCommsInterface. Initialize must run
 * first: it stores the comms object and subscribes to its connection, response and error events,
 * and SendToNetwork, _connect and _disconnect all use that object. Each response is routed by
 * status class to an overridable hook together with the message it answers, after which the next
 * queued message is sent unless a delay is due.
 */
using System;
using Janus.Comms;

namespace Janus.MessageHandler
{
	internal class MessageHandlerHTTP : MessageHandlerBase
    {
		#region Variables
		private HttpCommsInterface _comms;
		#endregion

		#region Constructors
		public MessageHandlerHTTP() : base() {}
        #endregion

        #region MessageHandlerBase methods
        public virtual void Initialize(HttpCommsInterface comms)
        {
            _debug.PrintLine("Initialized message handler");

            _comms = comms;
            _comms.onConnectionStatusChanged += OnConnectionStatusChanged;
            _comms.onReceivedFromServer += OnReceivedFromServer;
            _comms.onReceivedHttpError += OnReceivedHttpError;
        }

        /// <summary>
        /// These default hooks only log; subclasses override them to act on the reply.
        /// </summary>
        protected virtual void OnHttpRedirect (MessageItem lastSent, HTTPResp response)
        {
            _debug.PrintLine("OnHttpRedirect: {0}", response.StatusCode);
        }

        protected virtual void OnHttpClientError (MessageItem lastSent, HTTPResp response)
        {
            _debug.PrintLine("OnHttpClientError: {0}", response.StatusCode);
        }

        protected virtual void OnHttpOk (MessageItem lastSent, HTTPResp response)
        {
            _debug.PrintLine("OnHttpOk");
        }

        protected virtual void OnHttpServerError (MessageItem lastSent, HTTPResp response)
        {
            _debug.PrintLine("OnHttpServerError: {0}", response.StatusCode);
        }

        protected virtual void OnGeneralError (MessageItem lastSent, HTTPReq request, int statusCode, string content)
        {
            _debug.PrintLine("OnGeneralError for {0}: {1}, {2}", request.Url, statusCode, content);
        }

        protected override void SendToNetwork(MessageItem msg)
        {
			// Messages with InhibitTimer set are sent without starting the queue timer.
			if (!msg.InhibitTimer) {
				StartQueueTimer (msg.Timeout, msg.Retries);
			}
            _comms.SendRequest((HTTPReq)msg.Message, msg.Timeout);
		}

		protected override void _connect ()
		{
			_comms.Connect ();
		}

		protected override void _disconnect ()
		{
			_comms.Disconnect ();
		}
        #endregion

		#region event handlers
		protected void OnReceivedFromServer (HTTPResp response)
		{
			// Captured before NetworkResponseReceived runs so the hooks get the message this
			// response answers.
			MessageItem sent = _currentMessage;

			int responseCode = response.StatusCode;
			NetworkResponseReceived ();
			// Integer division picks the class: 404 / 100 is 4, so OnHttpClientError. Case 1 has
			// no statements and falls into case 2, so 1xx is handled as OK; codes outside 100 to
			// 599 go to OnGeneralError.
			switch (responseCode / 100) {
			case 1:
				// 1XX Informational/Connection (hardly ever used)
			case 2:
				// 2XX (e.g. 200 OK, 201 Created)
				OnHttpOk (sent, response);
				break;
			case 3:
				// 3XX (e.g. 301 Moved Permanently)
				OnHttpRedirect (sent, response);
				break;
			case 4:
				// 4XX (e.g. 403 Forbidden, 404 Not Found, 408 Request Timeout)
				OnHttpClientError (sent, response);
				break;
			case 5:
				// 5XX (Server Error, e.g. 500 InternalError)
				OnHttpServerError (sent, response);
				break;
			default:
				_debug.PrintLine("Unexpected HTTP response code: " + responseCode);
				OnGeneralError(sent, response.Request, responseCode, response.StatusMessage);
				break;
			}

			// Runs after the hook; the next message is sent here only when DelayNextMessage
			// returns false.
			if (!DelayNextMessage ()) {
				SendNextMessage ();
			}
		}

		/// <summary>
		/// Transport errors carry no response, so they skip the status dispatch and do not call
		/// SendNextMessage here.
		/// </summary>
		protected void OnReceivedHttpError(HTTPReq request, int statusCode, string content)
        {
            OnGeneralError(_currentMessage, request, statusCode, content);
        }
		#endregion
	}
}
