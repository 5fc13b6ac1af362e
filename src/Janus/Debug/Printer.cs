namespace Janus.Debug
{
    /// <summary>
    /// Prints "Name: text" on the console while debug is on and this printer is enabled in the
    /// Manager. The constructor does not touch the Manager, which makes a Printer of its own while
    /// it is still being built.
    /// </summary>
    internal class Printer
    {
        public string Name { get; private set; }

        public Printer(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The text is printed as it is, braces and all.
        /// </summary>
        public void PrintLine(string text)
        {
            if (Manager.Enabled && Manager.PrinterEnabled(Name))
            {
                Manager.ConsoleOut(Name + ": " + text);
            }
        }

        public void PrintLine(string format, params object[] args)
        {
            if (Manager.Enabled && Manager.PrinterEnabled(Name))
            {
                Manager.ConsoleOut(Name + ": " + string.Format(format, args));
            }
        }
    }
}
