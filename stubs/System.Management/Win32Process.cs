// Stand-in for the .NET Framework's System.Management (WMI), which Mono does not implement:
// Win32_Process.Create, through ManagementClass.InvokeMethod, starts the process on this machine,
// and a ManagementEventWatcher on Win32_ProcessStopTrace hears when each process started so ends
// (ProcessID, ExitStatus). It serves this machine only ("." , localhost, its own name); for any
// other machine it throws what WMI throws for one it cannot reach (RPC server unavailable).
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
	public class ManagementClass
	{
		private readonly string _path;

		public ManagementClass(string path)
		{
			_path = path;
		}

		/// <summary>
		/// Serves Win32_Process.Create(CommandLine, CurrentDirectory, ProcessStartupInformation,
		/// out ProcessId): gives back the return value, and the process id in args[3].
		/// </summary>
		public object InvokeMethod(string methodName, object[] args)
		{
			Win32Process.CheckMachine(_path);

			if (!Regex.IsMatch(_path, @":Win32_Process$", RegexOptions.IgnoreCase) || methodName != "Create")
				throw new NotSupportedException("Method not served by the WMI stand-in: " + _path + "." + methodName);

			return Win32Process.Create(args);
		}
	}

	public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

	public class EventArrivedEventArgs : EventArgs
	{
		internal EventArrivedEventArgs(ManagementBaseObject newEvent)
		{
			NewEvent = newEvent;
		}

		public ManagementBaseObject NewEvent { get; private set; }
	}

	public class ManagementEventWatcher
	{
		private readonly string _scope;

		public ManagementEventWatcher(string scope, string query)
		{
			if (!Regex.IsMatch(query, @"^\s*SELECT\s+\*\s+FROM\s+Win32_ProcessStopTrace\s*$", RegexOptions.IgnoreCase))
				throw new NotSupportedException("Event query not served by the WMI stand-in: " + query);

			_scope = scope;
		}

		public event EventArrivedEventHandler EventArrived;

		public void Start()
		{
			Win32Process.CheckMachine(_scope);
			Win32Process.Stopped += raise;
		}

		public void Stop()
		{
			Win32Process.Stopped -= raise;
		}

		private void raise(ManagementBaseObject stopTrace)
		{
			var handler = EventArrived;

			if (handler != null)
				handler(this, new EventArrivedEventArgs(stopTrace));
		}
	}

	internal static class Win32Process
	{
		internal static event Action<ManagementBaseObject> Stopped;

		/// <summary>
		/// A WMI path or scope, \\server\root\cimv2..., names this machine, or throws.
		/// </summary>
		internal static void CheckMachine(string path)
		{
			var server = Regex.Match(path, @"^\\\\([^\\]+)\\").Groups[1].Value;

			if (server != "" && server != "." && !server.Equals("localhost", StringComparison.OrdinalIgnoreCase) && !server.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase))
				throw new COMException("The RPC server is unavailable. (Exception from HRESULT: 0x800706BA)", unchecked((int)0x800706BA));
		}

		internal static uint Create(object[] args)
		{
			// The command line's first word, quoted or not, is the program; the rest its arguments.
			var commandLine = Regex.Match((string)args[0], @"^\s*(?:""([^""]*)""|(\S+))\s*(.*)$", RegexOptions.Singleline);
			var process = new Process
			{
				StartInfo = new ProcessStartInfo(commandLine.Groups[1].Success ? commandLine.Groups[1].Value : commandLine.Groups[2].Value, commandLine.Groups[3].Value)
				{
					UseShellExecute = false,
					WorkingDirectory = (string)args[1] ?? ""
				}
			};

			try
			{
				process.Start();
			}
			catch (Win32Exception e)
			{
				// 9 Path Not Found, 8 Unknown failure.
				return e.NativeErrorCode == 2 ? 9u : 8u;
			}

			var processId = (uint)process.Id;

			// Its end is told to the watchers from another thread, as WMI's events come.
			ThreadPool.QueueUserWorkItem(state =>
			{
				process.WaitForExit();

				var stopped = Stopped;

				if (stopped != null)
					stopped(new ManagementBaseObject("Win32_ProcessStopTrace", "ProcessID", new Dictionary<string, object>
					{
						{ "ProcessID", processId },
						{ "ExitStatus", unchecked((uint)process.ExitCode) },
					}));
			});

			args[3] = processId;
			return 0;
		}
	}
}
