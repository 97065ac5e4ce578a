using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using Microsoft.Win32;

namespace DeSleeper.Client.Installation
{
    /// <summary>
    /// The machines named in a targets text (separated by commas, semicolons or white space).
    /// "localhost", or no name at all, is this machine; every other name is a remote machine.
    /// </summary>
    public class InstallTargets
    {
        /// <summary>
        /// The service files are built for .NET Framework 4.6.2: its release number and later.
        /// </summary>
        private const int DotNetRelease = 394802;

        private readonly List<string> _names;
        private readonly bool _suppressCheckForDotNet;

        public InstallTargets(string targets, bool suppressCheckForDotNet = false)
        {
            _names = (targets ?? String.Empty).Split(new[] { ',', ';', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            _suppressCheckForDotNet = suppressCheckForDotNet;
        }

        public bool IncludesLocal
        {
            get { return _names.Count == 0 || _names.Any(isLocal); }
        }

        /// <summary>
        /// The remote machines that have the .NET Framework the service needs, or whose framework
        /// could not be read (or was not checked); each is checked as it is enumerated.
        /// </summary>
        public IEnumerable<string> CompatibleAndUnknownRemote
        {
            get { return _names.Where(name => !isLocal(name) && (_suppressCheckForDotNet || hasDotNet(name) != false)); }
        }

        private static bool isLocal(string name)
        {
            return String.Equals("localhost", name, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Reads the installed release of .NET Framework 4 from the machine's registry; null when
        /// the registry cannot be reached.
        /// </summary>
        private static bool? hasDotNet(string machineName)
        {
            try
            {
                using (RegistryKey machine = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, machineName))
                using (RegistryKey full = machine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
                {
                    return full != null && Convert.ToInt32(full.GetValue("Release", 0)) >= DotNetRelease;
                }
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
            catch (SecurityException)
            {
                return null;
            }
        }
    }
}
