// Stands in for the Crestron SIMPL# SDK: the processor's console is standard output here.
using System;

namespace Crestron.SimplSharp
{
    public static class CrestronConsole
    {
        public static void PrintLine(string message)
        {
            Console.WriteLine(message);
        }
    }
}
