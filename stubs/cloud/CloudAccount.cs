// Stand-in for the cloud service that keeps an account's pending wake-up requests. Here each
// request is one small file in a folder named by the account, under the folder named by the
// appSettings key "CloudFolder" (relative to the program's folder, or absolute). The file holds
// the host name on its first line and, optionally, the hardware address on its second. Each file
// is deleted when it is taken, so a request is taken once.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace DeSleeper.Library
{
	internal class CloudAccount
	{
		private readonly string _folder;

		internal CloudAccount(string userId)
		{
			var place = ConfigurationManager.AppSettings["CloudFolder"];
			if (string.IsNullOrEmpty(place))
			{
				throw new InvalidOperationException("The appSettings key CloudFolder is not set.");
			}
			_folder = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, place), userId);
			Directory.CreateDirectory(_folder);
		}

		internal IList<WakeUpRequest> TakeRequests()
		{
			var requests = new List<WakeUpRequest>();
			foreach (var file in Directory.GetFiles(_folder).OrderBy(File.GetLastWriteTimeUtc))
			{
				var lines = File.ReadAllLines(file).Select(line => line.Trim()).Where(line => line.Length > 0).ToArray();
				File.Delete(file);
				if (lines.Length > 0)
				{
					requests.Add(new WakeUpRequest { HostName = lines[0], MacAddress = lines.Length > 1 ? lines[1] : null });
				}
			}
			return requests;
		}
	}
}
