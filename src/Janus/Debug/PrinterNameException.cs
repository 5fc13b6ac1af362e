/*
 * An exception that carries only a message about a printer name.
 */
using System;

namespace Janus.Debug
{
    internal class PrinterNameException : Exception
    {
        public PrinterNameException(string message) : base(message)
        {
        }
    }
}
