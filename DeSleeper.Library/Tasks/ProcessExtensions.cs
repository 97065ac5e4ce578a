using System;
using System.Diagnostics;

namespace DeSleeper.Library.Tasks
{
	public static class ProcessExtensions
	{
		/// <summary>
		/// Throws when the exit code of the exited process is one that isError calls a failure.
		/// </summary>
		public static void ThrowOn(this Process process, Predicate<int> isError)
		{
			if (isError(process.ExitCode))
				throw new InvalidOperationException(String.Format("{0} exited with code {1}.", process.StartInfo.FileName, process.ExitCode));
		}
	}
}
