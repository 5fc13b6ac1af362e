// A stand-in for the extender system (a device), for trying AVSwitchCS on a machine without one.
// Usage: ExtenderStandIn <port> <devices.json> <username> <password>
using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace ExtenderStandIn
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.WriteLine("Usage: ExtenderStandIn <port> <devices.json> <username> <password>");
                Environment.Exit(2);
            }
            ExtenderSystem system = new ExtenderSystem(int.Parse(args[0]), JObject.Parse(File.ReadAllText(args[1])), args[2], args[3]);
            system.Start();
            Console.WriteLine("Extender stand-in listening on http://127.0.0.1:" + args[0] + "/");
            new ManualResetEvent(false).WaitOne();
        }
    }
}
