using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Janus.Comms;
using Xunit;

namespace CrestronSharp.Tests
{
    /// <summary>
    /// HTTPCrestronRequest on the client that HTTPClient makes, sending to the stand-in's login.
    /// </summary>
    public class HttpTests
    {
        /// <summary>
        /// A name that does not exist makes GetField return null, and the GetValue call then throws
        /// NullReferenceException.
        /// </summary>
        private static object Field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Each call wraps the same client in a new request that ignores its messages and carries
        /// the credentials "user" and "pass".
        /// </summary>
        private static HTTPCommsResponse Send(ICrestronClient client, HTTPReq request, int timeout)
        {
            return new HTTPCrestronRequest(message => { }, "user", "pass", client, request).send(timeout);
        }

        [Fact]
        public void Send_GivesTheClientItsTimeoutInSeconds()
        {
            using (Rig rig = new Rig(null))
            {
                ICrestronClient client = (ICrestronClient)Field(new HTTPClient(), "_client");
                Crestron.SimplSharp.Net.Http.HttpClient platform = (Crestron.SimplSharp.Net.Http.HttpClient)Field(client, "_client");
                HTTPReq login = new HTTPReq("POST", "http://127.0.0.1:" + rig.Port + "/login", new Dictionary<string, string>());

                Send(client, login, 5000);
                // 5000 ms arrives as 5 s, and a timeout of 0 arrives as 60.
                Assert.Equal(5, platform.Timeout);
                Send(client, login, 0);
                Assert.Equal(60, platform.Timeout);
            }
        }

        [Fact]
        public void Request_SendsBytesBeforeTheBodyAndCredentialsOnlyWithoutItsOwnAuthorization()
        {
            using (Rig rig = new Rig(null))
            {
                ICrestronClient client = (ICrestronClient)Field(new HTTPClient(), "_client");
                Crestron.SimplSharp.Net.Http.HttpClient platform = (Crestron.SimplSharp.Net.Http.HttpClient)Field(client, "_client");
                string url = "http://127.0.0.1:" + rig.Port + "/login";

                HTTPReq own = new HTTPReq("POST", url, new Dictionary<string, string> { { "Authorization", "Basic eDp5" } })
                {
                    Bytes = Encoding.UTF8.GetBytes("userid=admin&passwd=secret"),
                    Body = "userid=admin&passwd=wrong"
                };
                Assert.Equal(200, Send(client, own, 0).StatusCode);
                // The platform client is shared between both sends, so this null check has to come
                // before the send without a header sets UserName.
                Assert.Null(platform.UserName);

                HTTPReq plain = new HTTPReq("POST", url, new Dictionary<string, string>()) { Body = "userid=admin&passwd=secret" };
                Assert.Equal(200, Send(client, plain, 0).StatusCode);
                Assert.Equal("user", platform.UserName);
            }
        }
    }
}
