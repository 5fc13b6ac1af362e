// A stand-in for the extender system (a device): its controller's login and JSON-RPC API on
// 127.0.0.1, answering what CustomMessageHandler and AVSwitchCS send and keeping the state that
// the next GetExtenderSetting reports. It prints one line a request and keeps the same lines in
// Requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ExtenderStandIn
{
    public class ExtenderSystem
    {
        private const string API = "APIAutoAVSetting.";

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _username;
        private readonly string _password;
        private readonly JArray _config;
        private readonly JArray _videoWall;
        private readonly Dictionary<int, JToken> _presets = new Dictionary<int, JToken>();
        private readonly HashSet<string> _sessions = new HashSet<string>();
        private readonly List<string> _requests = new List<string>();

        /// <summary>
        /// devices is the GetExtenderSetting result at the start: {"config":[…],"videoWall":[…]}.
        /// </summary>
        public ExtenderSystem(int port, JObject devices, string username, string password)
        {
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _config = (JArray)devices["config"];
            _videoWall = (JArray)devices["videoWall"] ?? new JArray();
            _username = username;
            _password = password;
        }

        /// <summary>
        /// The lines printed so far, one a request.
        /// </summary>
        public List<string> Requests
        {
            get { lock (_requests) { return new List<string>(_requests); } }
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                HttpListenerResponse response = context.Response;
                string request = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath;
                try
                {
                    if (context.Request.Url.AbsolutePath == "/login")
                    {
                        Log(request);
                        Login(body, response);
                    }
                    else if (!HasSession(context.Request.Headers["Cookie"]))
                    {
                        Log(request + " (no session)");
                        response.StatusCode = 302;
                        response.RedirectLocation = "/login";
                    }
                    else
                    {
                        Answer(response, Call(request, body));
                    }
                }
                finally
                {
                    response.Close();
                }
            }
        }

        private void Log(string line)
        {
            Console.WriteLine(line);
            lock (_requests) { _requests.Add(line); }
        }

        private void Answer(HttpListenerResponse response, JObject answer)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
            response.ContentType = "application/json";
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private void Login(string form, HttpListenerResponse response)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (string pair in form.Split('&'))
            {
                string[] kv = pair.Split(new[] { '=' }, 2);
                fields[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
            }
            string userid, passwd;
            if (fields.TryGetValue("userid", out userid) && fields.TryGetValue("passwd", out passwd) && userid == _username && passwd == _password)
            {
                string token = Guid.NewGuid().ToString("N");
                _sessions.Add(token);
                response.AppendHeader("Set-Cookie", "session=" + token + "; Path=/");
                return;
            }
            response.StatusCode = 401;
        }

        private bool HasSession(string cookie)
        {
            if (cookie == null) return false;
            foreach (string part in cookie.Split(';'))
            {
                string[] kv = part.Trim().Split(new[] { '=' }, 2);
                if (kv[0] == "session" && kv.Length > 1 && _sessions.Contains(kv[1])) return true;
            }
            return false;
        }

        private JObject Call(string line, string body)
        {
            JObject request;
            try
            {
                request = JObject.Parse(body);
            }
            catch (JsonException)
            {
                Log(line + " (not JSON)");
                return Error(null, -32700, "Parse error");
            }
            JToken id = request["id"];
            string method = (string)request["method"];
            JToken param = request["params"];
            Log(line + " " + method + (param == null ? "" : " " + param.ToString(Formatting.None)));
            try
            {
                return new JObject { { "jsonrpc", "2.0" }, { "id", id }, { "result", Invoke(method, param) } };
            }
            catch (NotSupportedException)
            {
                return Error(id, -32601, "Method not found: " + method);
            }
            catch (Exception e)
            {
                return Error(id, -32602, "Invalid params: " + e.Message);
            }
        }

        private static JObject Error(JToken id, int code, string message)
        {
            return new JObject { { "jsonrpc", "2.0" }, { "id", id }, { "error", new JObject { { "code", code }, { "message", message } } } };
        }

        /// <summary>
        /// An unknown method throws NotSupportedException; an unknown device, preset or wall,
        /// KeyNotFoundException.
        /// </summary>
        private JToken Invoke(string method, JToken param)
        {
            switch (method)
            {
                case API + "GetExtenderSetting":
                    return new JObject { { "config", _config }, { "videoWall", _videoWall } };
                case API + "SetExtenderGroupIdCommand":
                    Device((string)param["macAddress"])["groupId"] = param["value"];
                    return "OK";
                case API + "SetExtenderMapping":
                    foreach (JToken preset in param)
                    {
                        _presets[(int)preset["Index"]] = preset;
                    }
                    return "OK";
                case API + "SetCurrentExtenderMapping":
                    JToken stored;
                    if (!_presets.TryGetValue((int)param["value"], out stored)) throw new KeyNotFoundException("Unknown preset " + param["value"]);
                    foreach (JToken mapping in stored["mappings"])
                    {
                        Device((string)mapping["macAddress"])["groupId"] = mapping["groupId"];
                    }
                    return "OK";
                case API + "AddExtenderVideoWallConfig":
                    _videoWall.Add(param);
                    return "OK";
                case API + "UpdateExtenderVideoWallTxSetting":
                    foreach (JToken cell in Wall(w => (int)w["id"] == (int)param["id"])["mapping"])
                    {
                        if ((int)cell["row"] == (int)param["row"] && (int)cell["column"] == (int)param["column"])
                        {
                            cell["txName"] = param["txName"];
                            cell["groupId"] = param["groupId"];
                        }
                    }
                    return "OK";
                case API + "SetActiveVideoWallConfig":
                    List<string> active = param.Select(n => (string)n).ToList();
                    foreach (JToken wall in _videoWall)
                    {
                        int index = active.IndexOf((string)wall["name"]);
                        wall["active"] = index >= 0;
                        wall["activeIndex"] = index >= 0 ? index + 1 : -1;
                    }
                    return "OK";
                case API + "DeleteExtenderVideoWallConfig":
                    Wall(w => (string)w["name"] == (string)param).Remove();
                    return "OK";
                case API + "SetExtenderRebootCommand":
                case API + "SetExtenderFactoryResetCommand":
                case API + "SetExtenderHDMIMuteCommand":
                    Device((string)param["macAddress"]);
                    return "OK";
                default:
                    throw new NotSupportedException();
            }
        }

        private JToken Device(string macAddress)
        {
            JToken device = _config.FirstOrDefault(d => (string)d["macAddress"] == macAddress);
            if (device == null) throw new KeyNotFoundException("Unknown device " + macAddress);
            return device;
        }

        private JToken Wall(Func<JToken, bool> match)
        {
            JToken wall = _videoWall.FirstOrDefault(match);
            if (wall == null) throw new KeyNotFoundException("Unknown video wall");
            return wall;
        }
    }
}
