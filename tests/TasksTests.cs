/*
 * Runs short shell processes to check that RemoteProcess.Start and Process both report the exit
 * code and that ThrowOn raises InvalidOperationException only when its predicate holds for that
 * code, and checks that SelfFlatteningException folds every inner message into its own.
 */
using System;
using System.Diagnostics;
using DeSleeper.Library;
using DeSleeper.Library.Tasks;
using Xunit;

namespace Tests
{
	public class TasksTests
	{
		static ProcessStartInfo exit(int code)
		{
			// The command "/bin/sh -c "exit N"" ends at once with exit code N, so exit(3) yields a
			// process whose ExitCode is 3.
			return new ProcessStartInfo("/bin/sh", "-c \"exit " + code + "\"") { UseShellExecute = false };
		}

		[Fact]
		public void RemoteProcessGivesTheExitCodeAndThrowsOnlyOnAFailure()
		{
			var success = RemoteProcess.Start(exit(0), "localhost");
			success.WaitForExit();
			success.ThrowOn(errorCode => errorCode != 0);

			var failure = RemoteProcess.Start(exit(3), "localhost");
			failure.WaitForExit();
			Assert.Equal(3, failure.ExitCode);
			Assert.Throws<InvalidOperationException>(() => failure.ThrowOn(errorCode => errorCode != 0));
		}

		[Fact]
		public void RemoteProcessThatCannotStartThrows()
		{
			Assert.Throws<InvalidOperationException>(() => RemoteProcess.Start(new ProcessStartInfo("/no/such/program"), "."));
		}

		[Fact]
		public void LocalProcessThrowsOnlyOnAFailure()
		{
			var success = Process.Start(exit(0));
			success.WaitForExit();
			success.ThrowOn(errorCode => errorCode != 0);

			var failure = Process.Start(exit(3));
			failure.WaitForExit();
			Assert.Throws<InvalidOperationException>(() => failure.ThrowOn(errorCode => errorCode != 0));
		}

		[Fact]
		public void SelfFlatteningExceptionTellsEveryCause()
		{
			// The messages are joined with one space. In the nested case the empty outer message
			// adds nothing, and the chain continues through the plain InvalidOperationException
			// down to C.
			Assert.Equal("A. B.", new SelfFlatteningException("A.", new Exception("B.")).Message);
			var nested = new SelfFlatteningException(String.Empty,
				new SelfFlatteningException("A.", new InvalidOperationException("B.", new Exception("C."))));
			Assert.Equal("A. B. C.", nested.Message);
		}
	}
}
