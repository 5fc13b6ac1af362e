/*
 * Keeps one process-wide registry of named debug printers, each with an on/off flag and references
 * tracked through PrinterData.AddRef and RemoveRef. CreatePrinter builds a name from the caller's
 * type and an optional identifier, then registers it or adds a reference; DestroyPrinter drops the
 * entry once RemoveRef reports true. Every registry access runs under the singleton's Sync lock.
 * ConsoleCommand parses console arguments to list printers or switch them singly or all at once,
 * and the creation defaults decide the flag a newly registered name starts with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharp;

namespace Janus.Debug
{
	internal class Manager
	{
		/// <summary>
		/// Controls when creating a printer logs a "Creating Logger" line: never, only when a name
		/// is first registered, or also on every repeat creation.
		/// </summary>
		public enum DebugSubsystemMessages { NEVER, ON_FIRST_INSTANCE, EVERY_TIME };

		private DebugSubsystemMessages _debugSubsystemMessages = DebugSubsystemMessages.ON_FIRST_INSTANCE;
		public static DebugSubsystemMessages DebugSubMessages
		{
			get { return Instance._debugSubsystemMessages; }
			set { Instance._debugSubsystemMessages = value; }
		}

		/// <summary>
		/// Flag given to a name when it is first registered; the -all console commands set it to
		/// match.
		/// </summary>
		private bool _enableDebugOnCreation;
		/// <summary>
		/// When true, the one-argument CreatePrinter adds the caller's hash code as identifier,
		/// giving each instance its own name.
		/// </summary>
		private bool _useHashCodeByDefault;

		public static bool EnableDebugOnCreation
		{
			get { return Instance._enableDebugOnCreation; }
			set
			{
				Instance._debug.PrintLine("Setting EnableDebugOnCreation to - " + value);
				Instance._enableDebugOnCreation = value;
			}
		}

		public static bool UseHashCodeByDefault
		{
			get { return Instance._useHashCodeByDefault; }
			set
			{
				Instance._debug.PrintLine("Setting UseHashCodeByDefault to - " + value);
				Instance._useHashCodeByDefault = value;
			}
		}

		private bool _enabled = true;

		/// <summary>
		/// Printer name to its flag and references; the manager's own printer is registered under
		/// its type name, disabled, at construction.
		/// </summary>
		private Dictionary<string, PrinterData> _allPrinters;

		private Printer _debug;
		public Utils.Sync Lock { get; private set; }

		private Manager()
		{
			_allPrinters = new Dictionary<string, PrinterData>();

			string className = this.GetType().FullName;
			this._debug = new Printer(className);
			this._allPrinters.Add(className, new PrinterData(false));

			Lock = new Utils.Sync();
		}

		private static Manager _instance = new Manager();

		private static Manager Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new Manager();
					ConsoleOut("Created new Debug.Manager: " + _instance.GetHashCode());
				}
				return _instance;
			}
		}

		public static bool Enabled
		{
			get { return Instance._enabled; }
			set
			{
				Instance._debug.PrintLine("Setting All Debug to - " + value);
				Instance._enabled = value;
			}
		}

		public int AllPrintersCount()
		{
			try
			{
				Instance.Lock.Lock();

				return _allPrinters.Count;
			}
			finally
			{
				Instance.Lock.Unlock();
			}
		}

		public static int PrinterCount()
		{
			return Instance.AllPrintersCount();
		}

		public static Printer CreatePrinter(object caller)
		{
			if (UseHashCodeByDefault)
			{
				// Hex identifier: a hash code of 255 on a CrestronSharp.CustomMessageHandler
				// yields the name CrestronSharp.CustomMessageHandler[FF].
				return CreatePrinter(caller, string.Format("{0:X}", caller.GetHashCode()));
			}
			return CreatePrinter(caller, null);
		}

		public static Printer CreatePrinter(object caller, string identifier)
		{
			return CreatePrinter(caller.GetType().FullName, identifier);
		}

		public static Printer CreatePrinter(string callerName, string identifier)
		{
			string printerName;

			if (identifier != null)
			{
				printerName = String.Format("{0}[{1}]", callerName, identifier);
			}
			else
			{
				printerName = callerName;
			}

			// Names containing a space are refused with PrinterNameException before anything is
			// registered.
			var parts = printerName.Split(' ');
			if (parts.Length != 1)
			{
				throw new PrinterNameException("The name: " + printerName + " is not valid as it contains space");
			}

			// A new Printer object is returned on every call, even for a name already registered;
			// only the registry entry is shared.
			Printer tmpDebug = new Printer(printerName);

			try
			{
				Instance.Lock.Lock();

				// First creation registers the name with the EnableDebugOnCreation flag; a repeat
				// keeps the existing flag and adds a reference.
				if (!Instance._allPrinters.ContainsKey(printerName))
				{
					ConsoleOut("Adding " + printerName + " to _allPrinters");
					if (DebugSubMessages != DebugSubsystemMessages.NEVER)
					{
						Instance._debug.PrintLine("Creating Logger - " + printerName);
					}
					Instance._allPrinters.Add(printerName, new PrinterData(EnableDebugOnCreation));
				}
				else
				{
					if (DebugSubMessages == DebugSubsystemMessages.EVERY_TIME)
					{
						Instance._debug.PrintLine("Creating Logger - " + printerName);
					}
					Instance._allPrinters[printerName].AddRef();
				}
			}
			finally
			{
				Instance.Lock.Unlock();
			}

			return tmpDebug;
		}

		public static void DestroyPrinter(Printer printer)
		{
			try
			{
				Instance.Lock.Lock();

				// The entry is removed only when RemoveRef returns true; a name not registered
				// makes the dictionary indexer throw KeyNotFoundException.
				if (Instance._allPrinters[printer.Name].RemoveRef())
				{
					ConsoleOut("Removing " + printer.Name + " from _allPrinters");

					Instance._allPrinters.Remove(printer.Name);
				}
			}
			finally
			{
				Instance.Lock.Unlock();
			}
		}

		public static void EnablePrinter(string name)
		{
			try
			{
				Instance.Lock.Lock();

				// Unknown names are ignored.
				if (Instance._allPrinters.ContainsKey(name))
				{
					Instance._debug.PrintLine("Enabling - " + name);
					Instance._allPrinters[name].SetEnabled(true);
				}
			}
			finally
			{
				Instance.Lock.Unlock();
			}
		}

		public static void DisablePrinter(string name)
		{
			try
			{
				Instance.Lock.Lock();

				if (Instance._allPrinters.ContainsKey(name))
				{
					Instance._debug.PrintLine("Disabling - " + name);
					Instance._allPrinters[name].SetEnabled(false);
				}
			}
			finally
			{
				Instance.Lock.Unlock();
			}
		}

		/// <summary>
		/// command[0] is only echoed; options start at command[1]. Accepted forms are [x, -list],
		/// [x, -all, -on or -off] and [x, -name, printerName, -on or -off]; anything else is echoed
		/// and ignored.
		/// </summary>
		public static void ConsoleCommand(string[] command)
		{
			try
			{
				Instance.Lock.Lock();

				if (command != null)
				{
		            string commandText = "";
		            foreach (string s in command)
		            {
		                commandText += " " + s;
		            }
		            ConsoleOut("Debug console command:" + commandText);

		            if (command.Length == 2)
		            {
		                // -list
		                if (command[1] == "-list")
		                {
		                    ConsoleOut("Known Loggers");
		                    foreach (string name in Instance._allPrinters.Keys)
		                    {
		                        ConsoleOut("  " + name + ": " + (Instance._allPrinters[name].IsEnabled() ? "on" : "off"));
		                    }
		                }
		            }
		            else if (command.Length == 3)
		            {
	                    if (command[1] == "-all")
	                    {
	                        string[] loggerNames = Instance._allPrinters.Keys.ToArray();
	                        if (command[2] == "-on")
	                        {
	                            foreach (string loggerName in loggerNames)
	                            {
	                                EnablePrinter(loggerName);
	                            }
	                            // Also changes the creation default, so printers registered later
	                            // start in the same state.
	                            EnableDebugOnCreation = true;
	                        }
	                        else if (command[2] == "-off")
	                        {
	                            foreach (string loggerName in loggerNames)
	                            {
	                                DisablePrinter(loggerName);
	                            }
	                            EnableDebugOnCreation = false;
	                        }
	                    }
		            }
		            else if (command.Length == 4 && command[1] == "-name")
		            {
		                if (command[3] == "-on")
		                {
	                        // Unknown or already enabled names are left untouched.
	                        if (Instance._allPrinters.ContainsKey(command[2]) && !Instance._allPrinters[command[2]].IsEnabled())
	                        {
	                            EnablePrinter(command[2]);
	                        }
	                        //else leave enabled
		                }
		                else if (command[3] == "-off")
		                {
		                    DisablePrinter(command[2]);
		                }
		            }

				}
			}
			finally
			{
				Instance.Lock.Unlock();
			}

		}

		/// <summary>
		/// Unregistered names report false.
		/// </summary>
		public static bool PrinterEnabled(string name)
		{
			try
			{
				Instance.Lock.Lock();

				if (Instance._allPrinters.ContainsKey(name))
				{
					return Instance._allPrinters[name].IsEnabled();
				}

				return false;
			}
			finally
			{
				Instance.Lock.Unlock();
			}
		}

		/// <summary>
		/// Registers the subsystem string as the name itself, with no type name or identifier.
		/// </summary>
		public static Printer CreateSubSystem(string subsystem)
		{
			return CreatePrinter(subsystem, null            );
		}

		public static void ConsoleOut(string msg)
		{
			CrestronConsole.PrintLine(msg);
		}
	}
}
