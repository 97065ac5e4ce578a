using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Threading;

namespace DeSleeper.Library.Tasks
{
	/// <summary>
	/// A process started on another machine through WMI (Win32_Process.Create on its
	/// \\machine\root\cimv2), whose exit is seen through that machine's Win32_ProcessStopTrace.
	/// </summary>
	public class RemoteProcess
	{
		private readonly string _fileName;
		private readonly ManagementEventWatcher _stopWatcher;

		/// <summary>
		/// The exit codes of the processes stopped on the machine since the watcher started, by
		/// process id: the stop of this one may come before Create has returned its id.
		/// </summary>
		private readonly Dictionary<uint, int> _stopped = new Dictionary<uint, int>();

		private uint _processId;

		private RemoteProcess(string fileName, string machineName)
		{
			_fileName = fileName;
			MachineName = machineName;
			_stopWatcher = new ManagementEventWatcher(String.Format(@"\\{0}\root\cimv2", machineName), "SELECT * FROM Win32_ProcessStopTrace");
			_stopWatcher.EventArrived += processStopped;
		}

		public string MachineName { get; private set; }

		public int ExitCode { get; private set; }

		public static RemoteProcess Start(ProcessStartInfo startInfo, string machineName)
		{
			var process = new RemoteProcess(startInfo.FileName, machineName);
			process.start(startInfo);
			return process;
		}

		private void start(ProcessStartInfo startInfo)
		{
			// Watching starts before the process, so that its stop cannot be missed.
			_stopWatcher.Start();

			var processClass = new ManagementClass(String.Format(@"\\{0}\root\cimv2:Win32_Process", MachineName));
			// CommandLine, CurrentDirectory, ProcessStartupInformation, and ProcessId given back.
			var parameters = new object[]
			{
				String.Format("\"{0}\" {1}", startInfo.FileName, startInfo.Arguments),
				String.IsNullOrEmpty(startInfo.WorkingDirectory) ? null : startInfo.WorkingDirectory,
				null,
				null
			};
			var result = Convert.ToUInt32(processClass.InvokeMethod("Create", parameters));

			if (result != 0)
			{
				_stopWatcher.Stop();
				throw new InvalidOperationException(String.Format("{0} could not be started on {1}: Win32_Process.Create returned {2}.", _fileName, MachineName, result));
			}

			_processId = Convert.ToUInt32(parameters[3]);
		}

		private void processStopped(object sender, EventArrivedEventArgs e)
		{
			lock (_stopped)
			{
				_stopped[Convert.ToUInt32(e.NewEvent["ProcessID"])] = unchecked((int)Convert.ToUInt32(e.NewEvent["ExitStatus"]));
				Monitor.PulseAll(_stopped);
			}
		}

		public void WaitForExit()
		{
			lock (_stopped)
			{
				while (!_stopped.ContainsKey(_processId))
					Monitor.Wait(_stopped);

				ExitCode = _stopped[_processId];
			}

			_stopWatcher.Stop();
		}

		/// <summary>
		/// Throws when the exit code of the exited process is one that isError calls a failure.
		/// </summary>
		public void ThrowOn(Predicate<int> isError)
		{
			if (isError(ExitCode))
				throw new InvalidOperationException(String.Format("{0} on {1} exited with code {2}.", _fileName, MachineName, ExitCode));
		}
	}
}
