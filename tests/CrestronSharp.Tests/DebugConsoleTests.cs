/*
 * Checks the debug console command and the printer naming rule: listing the loggers with their
 * on/off state, turning one logger on so that AddTobuffer prints a line, then turning all off so
 * it prints nothing, and refusing a printer name that holds a space. These tests redirect
 * Console.Out, so they run in a collection with parallel runs turned off.
 */
using System;
using System.IO;
using Janus.Debug;
using Xunit;

namespace CrestronSharp.Tests
{
    /// <summary>
    /// The console and the loggers' on/off are the process's own, so no other test runs beside these.
    /// </summary>
    [CollectionDefinition("Console", DisableParallelization = true)]
    public class ConsoleCollection
    {
    }

    [Collection("Console")]
    public class DebugConsoleTests
    {
        /// <summary>
        /// Captures what action writes to the console. The writer is synchronized so that writes
        /// from other threads land whole. The old writer is put back in finally, so a throwing
        /// action never leaves the console redirected.
        /// </summary>
        private static string Run(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void DebugCommands_ListTheLoggersAndTurnThemOnAndOff()
        {
            AVSwitchCS avSwitch = new AVSwitchCS();

            // A new AVSwitchCS lists its own logger as off, two spaces in.
            Assert.Contains("  AVSwitchCS: off", Run(() => avSwitch.ConsoleCommand("debug -list")));
            string on = Run(() =>
            {
                avSwitch.ConsoleCommand("debug -name AVSwitchCS -on");
                avSwitch.AddTobuffer("SW 1", "comb");
            });
            Assert.Contains("AVSwitchCS: AddTobuffer comb SW 1", on);
            string off = Run(() =>
            {
                // The listing runs inside the same capture as the silenced AddTobuffer, so one
                // string proves both that nothing was logged and that the logger now reads off.
                avSwitch.ConsoleCommand("debug -all -off");
                avSwitch.AddTobuffer("SW 2", "comb");
                avSwitch.ConsoleCommand("debug -list");
            });
            Assert.DoesNotContain("AddTobuffer", off);
            Assert.Contains("  AVSwitchCS: off", off);
        }

        [Fact]
        public void CreatePrinter_RefusesANameWithASpace()
        {
            Assert.Throws<PrinterNameException>(() => Manager.CreateSubSystem("AV Switch"));
        }
    }
}
