// Stand-in for the .NET Framework's System.Management (WMI), which Mono does not implement: keeps
// what ManagementObject.Put writes in a state file, so that later reads, in this run or the next,
// see it. The file is state.txt in the folder that the environment variable WMI_STUB_STATE names,
// by default ~/.local/share/wmi-stub; one line per written property: class, key, property, value,
// separated by tabs.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace System.Management
{
	internal static class WmiState
	{
		private static string FilePath
		{
			get
			{
				var folder = Environment.GetEnvironmentVariable("WMI_STUB_STATE");

				if (string.IsNullOrEmpty(folder))
					folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "wmi-stub");

				return Path.Combine(folder, "state.txt");
			}
		}

		private static List<string[]> Read()
		{
			if (!File.Exists(FilePath))
				return new List<string[]>();

			return File.ReadAllLines(FilePath).Select(line => line.Split('\t')).Where(fields => fields.Length == 4).ToList();
		}

		/// <summary>
		/// Gives the instances the values kept for them.
		/// </summary>
		internal static void Apply(IEnumerable<ManagementBaseObject> instances)
		{
			var kept = Read();

			foreach (var instance in instances)
				foreach (var fields in kept.Where(fields => fields[0] == instance.ClassName && fields[1] == instance.Key))
					instance.Restore(fields[2], fields[3]);
		}

		internal static void Save(ManagementBaseObject instance)
		{
			var lines =
				(from fields in Read()
				 where !(fields[0] == instance.ClassName && fields[1] == instance.Key && instance.Changed.Contains(fields[2]))
				 select fields).ToList();

			foreach (var propertyName in instance.Changed.Distinct())
				lines.Add(new[] { instance.ClassName, instance.Key, propertyName, Convert.ToString(instance[propertyName], CultureInfo.InvariantCulture) });

			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			File.WriteAllLines(FilePath, lines.Select(fields => string.Join("\t", fields)));
			instance.Changed.Clear();
		}
	}
}
