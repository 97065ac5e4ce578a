using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using DeSleeper.Library.PowerManagement;
using DeSleeper.XPowerCfg;
using Xunit;

namespace Tests
{
	public class XPowerCfgTests
	{
		/// <summary>
		/// Each row gives the arguments and then the expected ShouldCreate, ShouldList,
		/// ShouldQuery, QueryScheme, EnableWakeOnLan and ShouldQueryWakeOnLan. For example, no
		/// arguments leave ShouldCreate null and turn on ShouldQuery, while -q after
		/// -enable-wakeonlan leaves EnableWakeOnLan false.
		/// </summary>
		[Theory]
		[InlineData("", null, false, true, null, false, false)]
		[InlineData("-l", false, true, false, null, false, false)]
		[InlineData("-q", false, false, true, null, false, false)]
		[InlineData("/q Balanced", false, false, true, "Balanced", false, false)]
		[InlineData("-q -l", false, true, true, null, false, false)]
		[InlineData("-enable-wakeonlan", false, false, false, null, true, true)]
		[InlineData("-enable-wakeonlan -q", false, false, true, null, false, true)]
		[InlineData("-disk-timeout 60 -enable-wakeonlan", true, false, true, null, true, true)]
		public void ParserSetsModes(string args, bool? create, bool list, bool query, string scheme, bool enable, bool queryWakeOnLan)
		{
			// Splitting on spaces and dropping empty entries turns "" into no arguments at all.
			var parser = new ArgumentParser(args.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
			Assert.Equal(create, parser.ShouldCreate);
			Assert.Equal(list, parser.ShouldList);
			Assert.Equal(query, parser.ShouldQuery);
			Assert.Equal(scheme, parser.QueryScheme);
			Assert.Equal(enable, parser.EnableWakeOnLan);
			Assert.Equal(queryWakeOnLan, parser.ShouldQueryWakeOnLan);
		}

		[Fact]
		public void TimeoutSuffixSetsOneSideAndInvalidValueWarns()
		{
			// Console output is captured so that the warning can be checked, and it is restored in
			// finally even if the constructor throws.
			var console = Console.Out;
			var output = new StringWriter();
			Console.SetOut(output);
			ArgumentParser parser;
			try
			{
				parser = new ArgumentParser(new[] { "-standby-timeout-ac", "90", "-monitor-timeout-dc", "00:02:00", "-disk-timeout", "soon" });
			}
			finally { Console.SetOut(console); }
			// A bare number counts as seconds and an hh:mm:ss value as a time span. Each suffixed
			// option sets only its own side and leaves the other at its default: standby 15
			// minutes, monitor 5. The invalid disk value leaves 10 minutes on both sides.
			Assert.Equal(TimeSpan.FromSeconds(90), parser.MaximumIdleTimeout.Ac);
			Assert.Equal(TimeSpan.FromMinutes(15), parser.MaximumIdleTimeout.Dc);
			Assert.Equal(TimeSpan.FromMinutes(5), parser.MaximumVideoTimeout.Ac);
			Assert.Equal(TimeSpan.FromMinutes(2), parser.MaximumVideoTimeout.Dc);
			Assert.Equal(TimeSpan.FromMinutes(10), parser.MaximumHardDriveTimeout.Ac);
			Assert.Equal(TimeSpan.FromMinutes(10), parser.MaximumHardDriveTimeout.Dc);
			Assert.Contains("Invalid disk timeout value [soon]", output.ToString());
		}

		[Fact]
		public void ApplySettingsCapsTimeouts()
		{
			var settings = new PowerSettings
			{
				IdleTimeout = TimeSpan.FromMinutes(30),
				VideoTimeout = TimeSpan.Zero,
				HardDriveTimeout = TimeSpan.FromMinutes(5),
				ProcessorPowerSettings = ProcessorPowerSettings.None
			};
			// applySettings is private, so it is found by reflection with its exact parameter
			// types. The maximums are passed for idle, video and hard drive, in that order.
			typeof(Program).GetMethod("applySettings", BindingFlags.NonPublic | BindingFlags.Static, null,
					new[] { typeof(PowerSettings), typeof(TimeSpan), typeof(TimeSpan), typeof(TimeSpan) }, null)
				.Invoke(null, new object[] { settings, TimeSpan.Zero, TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(10) });
			// a zero maximum leaves the value, a zero (never) value is capped, a smaller one stays
			Assert.Equal(TimeSpan.FromMinutes(30), settings.IdleTimeout);
			Assert.Equal(TimeSpan.FromMinutes(5), settings.VideoTimeout);
			Assert.Equal(TimeSpan.FromMinutes(5), settings.HardDriveTimeout);
			// A processor setting of None comes back as Adaptive.
			Assert.Equal(ProcessorPowerSettings.Adaptive, settings.ProcessorPowerSettings);
		}

		[Fact]
		public void BareRunCreatesOptimizedSchemeAndSecondRunChangesIt()
		{
			var state = Path.Combine(Path.GetTempPath(), "powrprof-" + Guid.NewGuid());
			try
			{
				var optimized = @"\[3\]\*Scheme GUID: [0-9a-f-]+, \(Optimized Power Scheme\)";
				var first = run(state);
				var guid = Regex.Match(first, optimized).Value;
				Assert.NotEmpty(guid);
				Assert.Matches(@"Standby Timeout\s+:\s+00:15:00\s+00:15:00", first);

				// A value of 600 seconds gives a 10-minute standby on both sides, and the DC
				// monitor timeout becomes 2 minutes while AC keeps 5. The same GUID, and a single
				// Optimized scheme in the -l list, show that the scheme was changed and not
				// created again.
				var second = run(state, "-standby-timeout", "600", "-monitor-timeout-dc", "00:02:00");
				Assert.Contains(guid, second);
				Assert.Matches(@"Standby Timeout\s+:\s+00:10:00\s+00:10:00", second);
				Assert.Matches(@"Monitor Timeout\s+:\s+00:05:00\s+00:02:00", second);
				Assert.Single(Regex.Matches(run(state, "-l"), "Optimized Power Scheme"));
			}
			finally { File.Delete(state); }
		}

		private static string run(string state, params string[] args)
		{
			var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XPowerCfg.exe") + "\" " + string.Join(" ", args))
			{
				UseShellExecute = false,
				RedirectStandardOutput = true
			};
			start.EnvironmentVariables["POWRPROF_STUB_STATE"] = state;
			using (var process = Process.Start(start))
			{
				// Standard output is read to the end before WaitForExit, so a full pipe cannot
				// leave the child process blocked.
				var output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}
	}
}
