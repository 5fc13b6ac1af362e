// Does the SIMPL+ module's part on a machine without a control processor: makes an AVSwitchCS,
// prints what its delegates report, and calls it with the lines read from standard input.
// Usage: Host <ip> <port> <pollTime> <username> <password>
using System;
using CrestronSharp;

namespace Host
{
    class Program
    {
        static void Main(string[] args)
        {
            AVSwitchCS avSwitch = new AVSwitchCS();
            avSwitch.ConnectionStatusDelegate = str => Console.WriteLine("ConnectionStatus " + str);
            avSwitch.ConnectionStateDelegate = value => Console.WriteLine("ConnectionState " + value);
            avSwitch.ConfigurationStatusDelegate = str => Console.WriteLine("ConfigurationStatus " + str);
            avSwitch.AliasExtractInDelegate = (value, str) => Console.WriteLine("AliasExtractIn " + value + " " + str);
            avSwitch.AliasExtractOutDelegate = (value, str) => Console.WriteLine("AliasExtractOut " + value + " " + str);
            avSwitch.SwitchFeedbackDelegate = (str1, str2) => Console.WriteLine("SwitchFeedback " + str1 + " " + str2);
            avSwitch.Initialise(args[0], ushort.Parse(args[1]), ushort.Parse(args[2]), args[3], args[4]);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(' ');
                if (words[0] == "recall")
                {
                    avSwitch.RecallPreset(int.Parse(words[1]));
                }
                else if (words[0] == "store")
                {
                    avSwitch.storePreset(int.Parse(words[1]), words[2]);
                }
                else if (words[0] == "reinitialise")
                {
                    avSwitch.Reinitialise();
                }
                else if (words[0] == "debug")
                {
                    avSwitch.ConsoleCommand(line);
                }
                else if (words.Length > 1)
                {
                    // "<type> <text>", the type being comb, vw or oneway.
                    avSwitch.AddTobuffer(line.Substring(words[0].Length + 1), words[0]);
                }
            }
        }
    }
}
