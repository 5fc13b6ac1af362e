/*
 * Drives an HTTP-controlled AV switch: it logs in with a form POST, keeps the returned cookie on
 * every later JSON-RPC POST to the api path, and polls the extender settings to rebuild routing
 * state. Login is gated by _authenticatedState, and base.OnConnected runs only after a login reply
 * that carries a cookie, so base connection handling waits for authentication. Responses of every
 * status class reach the per-message callback through _handleResponse. A poll reply becomes input,
 * output and video-wall maps, group ids tie outputs to inputs, and GetStatus pushes switch
 * feedback and the maps to the AVSwitchCS parent.
 */
using System;
using System.Collections.Generic;
using Crestron.SimplSharp;
using Crestron.SimplSharp.CrestronSockets;
using Crestron.SimplSharp.WebScripting;
using Newtonsoft.Json.Linq;
using Crestron.SimplSharp.Net.Http;
using Janus.Timer;
using Janus.Comms;
using Janus.Debug;
using Janus.MessageHandler;

namespace CrestronSharp
{
	internal class CustomMessageHandler : Janus.MessageHandler.MessageHandlerHTTP
    {
		private const string USER_AGENT = "Crestron/Janus1.0";

		#region Variables
		/// <summary>
		/// Login form headers; the body built in login matches the urlencoded content type.
		/// </summary>
		private Dictionary<string, string> _loginHeaders = new Dictionary<string, string>{ 
				{"Accept","text/plain"},
				{"Content-Type","application/x-www-form-urlencoded"},
				{"User-Agent",USER_AGENT}
        };

		/// <summary>
		/// Headers for api calls; _onLoginResponse adds the session cookie here, so every later
		/// SendMessage carries it.
		/// </summary>
		private Dictionary<string, string> _apiHeaders = new Dictionary<string, string>{ 
			{"Accept","text/plain"},
			{"Content-Type", "text/plain"},
			{"User-Agent",USER_AGENT}
        };
	
		/// <summary>
		/// Keyed by the number parsed from an IN device name; each value is that device's JSON node
		/// with friendlyName added.
		/// </summary>
		private Dictionary<ushort, JToken> _inputs;
		private Dictionary<ushort, JToken> _outputs;
		/// <summary>
		/// Maps a device groupId to the input number that owns it; outputs reporting that groupId
		/// are shown as routed from that input. Not cleared between polls, so entries from earlier
		/// replies stay.
		/// </summary>
		private Dictionary<ushort, ushort> _groups;
		private Dictionary<string, JToken> _videoWall;
		/// <summary>
		/// Output number to routed input number, rebuilt by each GetStatus.
		/// </summary>
		private Dictionary<ushort, ushort> _currentState;
		private AVSwitchCS _parent;
		private string _baseUrl;
		private string _username;
		private string _password;
		/// <summary>
		/// -1 means not logged in, 0 a login request is outstanding, 1 a cookie was received; login
		/// only acts on -1.
		/// </summary>
		private int _authenticatedState;
    	private AsyncTimer _pollTimer;
    	#endregion

		#region Constructors
		public CustomMessageHandler  (AVSwitchCS parent, string ipAddress, int port, string username, string password) : base ()
        {
			_authenticatedState = -1;
            _debug = Manager.CreatePrinter(this);
			_parent = parent;
			if (port == 80) {
				_baseUrl = "http://" + ipAddress + "/";
                }
                else
                {
				_baseUrl = "http://" + ipAddress + ":" + port + "/";
			}
			_username = username;
			_password = password;
			PING_TIME_PERIOD = 0;

			_inputs= new Dictionary<ushort, JToken>();
			_outputs= new Dictionary<ushort, JToken>();
			_groups= new Dictionary<ushort, ushort>();
			_videoWall= new Dictionary<string, JToken>();
			_currentState= new Dictionary<ushort, ushort>();
		}
        #endregion

        #region MessageHandlerHTTP methods
		/// <summary>
		/// Starts login instead of calling base.OnConnected; the base call happens in
		/// _onLoginResponse once a cookie arrives.
		/// </summary>
		protected override void OnConnected ()
		{
			login ();
		}

		protected override void OnDisconnected (out bool keepDisconnected, out int reconnectTime)
		{
			base.OnDisconnected (out keepDisconnected, out reconnectTime);
			// Forces a fresh login on the next connect or SendMessage.
			_authenticatedState = -1;
		}

		public void SendMessage(string body, string tag, HttpResponseCallback callback)
		{
			// Does nothing unless unauthenticated; the api request is queued whatever the login
			// state, so it may sit behind a pending login.
			login ();
			MessageItem msgItem = new MessageItem(
				new HTTPReq ("POST", _baseUrl + "api", _apiHeaders) { Body = body },
				tag);
			msgItem.ResponseHandler = new ResponseHandler (callback);
			AddMessage (msgItem);
		}

		private void login ()
		{
			if (_authenticatedState == -1)
            {
				// Set before sending so calls arriving while the login is outstanding do not send
				// a second one.
				_authenticatedState = 0;
				HTTPReq loginRequest = new HTTPReq ("POST", _baseUrl + "login", _loginHeaders);
				MessageItem msgItem = new MessageItem(
					loginRequest,
					"login", 5000, 3);
				// Both fields are escaped, so a username "a b" is sent as userid=a%20b.
				loginRequest.Body = "userid=" + Uri.EscapeDataString(_username) + "&passwd=" + Uri.EscapeDataString(_password);
				msgItem.ResponseHandler = new ResponseHandler(_onLoginResponse);
				// Held at 5000 while login is outstanding and set back to 0 when its response
				// arrives.
				DELAY_BETWEEN_MESSAGES = 5000;
				SendImmediateMessage (msgItem);
            }
        }

		private void _onLoginResponse(HTTPResp response)
        {
			response.getBody ();
			DELAY_BETWEEN_MESSAGES = 0;
            // Success needs a status below 300 and a Set-Cookie header; any other reply, including
            // a 2xx without a cookie, resets the state and drops the connection.
            if (response.StatusCode < 300 && response.Headers.ContainsKey("Set-Cookie"))
            {
				_authenticatedState = 1;
                _apiHeaders["Cookie"] = response.Headers["Set-Cookie"];
                _apiHeaders["Set-Cookie"] = response.Headers["Set-Cookie"];
				// Only now does base connection handling run, after the cookie is in _apiHeaders.
				base.OnConnected ();
                return;
            }
			_authenticatedState = -1;
			Disconnect (false);
        }

		protected override void SendNextPoll()
		{
			if (_pollTimer != null)
			{
				_pollTimer.Stop();
			}
			// Each call replaces any running timer, so only one poll is pending; when it fires
			// after the 10000 period, PollTimeOut sends the next poll.
			_pollTimer = new AsyncTimer("Poll");
			_pollTimer.Callback = PollTimeOut;
			_pollTimer.CreateTimer(10000);
		}

		private void PollTimeOut(AsyncTimer firedBy)
		{
			_debug.PrintLine("_pollTimeOut()");
			if (_pollTimer != null)
			{
				_pollTimer.Stop();
				_pollTimer = null; 
			}
			SendPoll();
		}

		protected override void OnHttpRedirect (MessageItem lastSent, HTTPResp response)
		{
        	_debug.PrintLine("OnHttpRedirect: {0}", response.StatusCode);
			// A 302 is taken as a lost session, so the next SendMessage logs in again; the
			// response still reaches the callback.
			if (response.StatusCode == 302) {
				_authenticatedState = -1;
			}
			_handleResponse (lastSent, response);
		}

		protected override void OnHttpClientError (MessageItem lastSent, HTTPResp response)
		{
        	_debug.PrintLine("OnHttpClientError: {0}", response.StatusCode);
			_handleResponse (lastSent, response);
		}

		protected override void OnHttpOk (MessageItem lastSent, HTTPResp response)
		{
        	_debug.PrintLine("OnHttpOk");
			_handleResponse (lastSent, response);
		}

		protected override void OnHttpServerError (MessageItem lastSent, HTTPResp response)
		{
        	_debug.PrintLine("OnHttpServerError: {0}", response.StatusCode);
			_handleResponse (lastSent, response);
		}

		protected void _handleResponse(MessageItem lastSent, HTTPResp response)
		{
			// Only messages built with this class's ResponseHandler get a callback; a null
			// lastSent or another handler type is ignored.
			if (lastSent != null && lastSent.ResponseHandler is ResponseHandler) {
				((ResponseHandler)lastSent.ResponseHandler).Callback(response);
			}
		}
		#endregion

		private void SendPoll()
		{
			_debug.PrintLine("SendMessage GetExtenderSetting");
			SendMessage(
				"{\"jsonrpc\": \"2.0\",\"id\": \"20\",\"method\": \"APIAutoAVSetting.GetExtenderSetting\"}",
				"poll", _handlePollReceived);
		}

		public void Reinitialise()
		{
			// Sends a poll straight away instead of waiting for the timer.
			SendPoll();
		}

		private void SetInputName(ushort input, string name)
		{
			_parent.AliasExtractInDelegate(input, name);
		}

		private void SetOutputName(ushort output, string name)
		{
			_parent.AliasExtractOutDelegate(output, name);
		}

		/// <summary>
		/// Parses the number between start and the first dash, or to the end when there is none:
		/// "IN3-Lobby" with start 2 gives 3, "OUT12" with start 3 gives 12. A dash at index 0
		/// counts as no dash.
		/// </summary>
		private ushort GetNumber(int start, string name)
		{
			int dashPos = name.IndexOf("-");
			if (dashPos > 0)
			{
				string num = name.Substring(start, dashPos - start);
				_debug.PrintLine("name {0} GetNumber {1} start {2} dashPos {3}", name, num, start, dashPos);
				return (ushort)int.Parse(num);
			}
			return (ushort)int.Parse(name.Substring(start));
		}

		/// <summary>
		/// Returns the text after the first dash: "IN3-Lobby" gives "Lobby"; a name with no dash is
		/// returned whole.
		/// </summary>
		private string GetName(string name)
		{
			int dashPos = name.IndexOf("-");
			if (dashPos > 0)
			{
				return name.Substring(dashPos + 1);
			}
			return name;
		}

		private void GetStatus()
		{
			_currentState = new Dictionary<ushort, ushort>();
			foreach (KeyValuePair<ushort, JToken> output in _outputs)
			{
				ushort input;
				// An output whose groupId has no input in _groups gets 0, the ushort default from
				// TryGetValue.
				_groups.TryGetValue((ushort)output.Value["groupId"], out input);
				_currentState[output.Key] = input;
				// Output 2 fed by input 3 sends "SW 2=3;".
				_parent.SwitchFeedbackDelegate("SW " + output.Key + "=" + input + ";", "comb");
			}
			_parent.OutputDevices = _outputs;
			_parent.InputDevices = _inputs;
			_parent.VideoWalls = _videoWall;
		}
		
		private void _handlePollReceived(HTTPResp response)
		{
			String status = "OK";
			// Non-2xx replies are dropped without touching current state, as are unparsable bodies
			// and replies without result.
			if (response.StatusCode > 299)
			{
				return;
			}
			string body = response.getBody ();
			_debug.PrintLine("Response body: " + body);

			JObject reply;
			try {
				reply = JObject.Parse (body);
			} catch (Newtonsoft.Json.JsonException) {
				return;
			}
			if (reply ["result"] == null) {
				return;
			}
			// Replaced rather than cleared, so the dictionaries handed to the parent by the last
			// GetStatus keep their old content.
			_inputs = new Dictionary<ushort, JToken>();
			_outputs = new Dictionary<ushort, JToken>();
			_videoWall = new Dictionary<string, JToken>();
			if (reply ["result"] ["config"] != null) {
				foreach (var device in reply["result"]["config"]) {
					string deviceName = (string)device ["deviceName"];
					int groupId = (int)device ["groupId"];
					// Ordinal prefix test; any device not starting with IN or OUT marks the whole
					// reply "Bad Alias Name".
					if (deviceName.StartsWith ("IN", StringComparison.Ordinal)) {
						ushort input = GetNumber (2, deviceName);
						_inputs [input] = device;
						string input_alias = GetName(deviceName);
						_inputs [input]["friendlyName"] = input_alias;
						SetInputName (input, input_alias);
						// The input now owns its groupId, so outputs reporting that group map to
						// this input in GetStatus.
						_groups [(ushort)groupId] = input;
					} 
					else if (deviceName.StartsWith ("OUT", StringComparison.Ordinal)) {
						ushort output = GetNumber(3, deviceName);
						_outputs [output] = device;
						string output_alias = GetName(deviceName);
						_outputs [output]["friendlyName"] = output_alias;
						SetOutputName (output, output_alias);
					}
					else
					{
						_debug.PrintLine("Bad Alias Name");
						status = "Bad Alias Name";
					}
	            }
				// The status is reported once per reply, and only when config is present.
				if (_parent.ConfigurationStatusDelegate != null)
				{
					_parent.ConfigurationStatusDelegate(status);
				}
			}

			if (reply ["result"] ["videoWall"] != null) {
	            
				foreach (var wall in reply["result"]["videoWall"]) {
					_debug.PrintLine("handle_pollReceived -> videoWall" + wall ["name"]);
					// Walls are keyed by name, so a repeated name keeps the last entry.
					_videoWall [(string)wall ["name"]] = wall;
				}
			}
			// Runs even without config, in which case _outputs is empty and no switch feedback is
			// sent.
			GetStatus();
		}

		/// <summary>
		/// Wraps the callback in a distinct type so _handleResponse can pick out messages sent
		/// through SendMessage or login by a type test.
		/// </summary>
		internal class ResponseHandler
		{
			public readonly HttpResponseCallback Callback;

			public ResponseHandler(HttpResponseCallback callback)
			{
				this.Callback = callback;
			}
		}

		internal delegate void HttpResponseCallback(HTTPResp response);
    }
}
