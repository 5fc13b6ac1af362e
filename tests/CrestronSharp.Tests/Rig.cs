using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CrestronSharp;
using ExtenderStandIn;
using Newtonsoft.Json.Linq;

namespace CrestronSharp.Tests
{
    /// <summary>
    /// An AVSwitchCS joined to an extender stand-in on a loopback port of its own, as the host
    /// joins them, with every delegate's report collected in Reports.
    /// </summary>
    internal sealed class Rig : IDisposable
    {
        public readonly int Port = FreePort();
        public ExtenderSystem StandIn;
        public readonly AVSwitchCS Switch = new AVSwitchCS();
        private readonly List<string> _reports = new List<string>();

        /// <summary>
        /// With a null password Initialise is left to the test. The stand-in takes standInPassword
        /// and the devices of StartStandIn.
        /// </summary>
        public Rig(string password = "secret", string standInPassword = "secret", Action<JObject> change = null)
        {
            StandIn = StartStandIn(Port, standInPassword, change);
            Switch.ConnectionStatusDelegate = str => Report("Status " + str);
            Switch.ConnectionStateDelegate = value => Report("State " + value);
            Switch.ConfigurationStatusDelegate = str => Report("Config " + str);
            Switch.AliasExtractInDelegate = (value, str) => Report("In " + value + " " + str);
            Switch.AliasExtractOutDelegate = (value, str) => Report("Out " + value + " " + str);
            Switch.SwitchFeedbackDelegate = (str1, str2) => Report(str1 + " " + str2);
            if (password == null) return;
            Switch.Initialise("127.0.0.1", (ushort)Port, 10, "admin", password);
            if (password == standInPassword) WaitFor(() => Reports.Count(r => r.StartsWith("SW ")) >= 4);
        }

        public List<string> Reports
        {
            get { lock (_reports) { return new List<string>(_reports); } }
        }

        private void Report(string line)
        {
            lock (_reports) { _reports.Add(line); }
        }

        /// <summary>
        /// change, where given, edits the devices of devices.json before the stand-in starts.
        /// </summary>
        public static ExtenderSystem StartStandIn(int port, string password = "secret", Action<JObject> change = null)
        {
            JObject devices = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "devices.json")));
            if (change != null) change(devices);
            ExtenderSystem standIn = new ExtenderSystem(port, devices, "admin", password);
            standIn.Start();
            return standIn;
        }

        /// <summary>
        /// The params of each call of method that reached the stand-in, in order.
        /// </summary>
        public List<string> Sent(string method)
        {
            string prefix = "POST /api APIAutoAVSetting." + method + " ";
            return StandIn.Requests.Where(r => r.StartsWith(prefix)).Select(r => r.Substring(prefix.Length)).ToList();
        }

        /// <summary>
        /// Polls at once and returns the switch feedback of that poll.
        /// </summary>
        public List<string> NextPoll()
        {
            lock (_reports) { _reports.Clear(); }
            Switch.Reinitialise();
            WaitFor(() => Reports.Count(r => r.StartsWith("SW ")) >= 4);
            return Reports.Where(r => r.StartsWith("SW ")).ToList();
        }

        public static void WaitFor(Func<bool> condition)
        {
            DateTime deadline = DateTime.UtcNow.AddSeconds(25);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline) throw new TimeoutException("The condition did not come true in time");
                Thread.Sleep(20);
            }
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            StandIn.Stop();
        }
    }
}
