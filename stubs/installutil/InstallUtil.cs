// Stand-in for the Windows InstallUtil.exe: runs the installers of an assembly. Mono's
// installutil accepts no installer parameters and gives the installers no Context, and Mono's
// Installer.Install raises no events, so this program gives each installer the Context that
// InstallUtil.exe would (/Name=value parameters) and raises BeforeInstall itself.
//     mono InstallUtil.exe [/Name=value ...] assembly.exe
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace InstallUtil
{
	static class Program
	{
		static int Main(string[] args)
		{
			var parameters = args.Where(arg => Regex.IsMatch(arg, @"^/\w+=")).ToArray();
			var path = args.Except(parameters).LastOrDefault();
			if (path == null)
			{
				Console.Error.WriteLine("Usage: InstallUtil [/Name=value ...] assembly");
				return 1;
			}

			var context = new InstallContext();
			foreach (var parameter in parameters)
			{
				var split = parameter.IndexOf('=');
				context.Parameters[parameter.Substring(1, split - 1)] = parameter.Substring(split + 1);
			}

			try
			{
				var assembly = Assembly.LoadFrom(Path.GetFullPath(path));
				foreach (var type in assembly.GetTypes())
				{
					var runInstaller = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
					if (!type.IsSubclassOf(typeof(Installer)) || runInstaller == null || !runInstaller.RunInstaller)
					{
						continue;
					}

					Console.WriteLine("Installing {0}", type.FullName);
					var installer = (Installer)Activator.CreateInstance(type);
					installer.Context = context;
					var state = new Hashtable();
					raise(installer, "OnBeforeInstall", state);
					installer.Install(state);
					installer.Commit(state);
				}
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e is TargetInvocationException ? e.InnerException : e);
				return 1;
			}
			return 0;
		}

		private static void raise(Installer installer, string method, IDictionary state)
		{
			typeof(Installer).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(installer, new object[] { state });
		}
	}
}
