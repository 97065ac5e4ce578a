using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;
using System.Windows;

namespace WakeOnLanClient
{
    /// <summary>
    /// Runs the installers of WakeOnLanServiceHost.exe, which is resolved against the current
    /// working directory.
    /// </summary>
    class Installer
    {
        public void InstallService(string localAddress, bool asPeer, string peerAddress)
        {
            var savedState = new Hashtable();
            var commandLineArguments = new List<string>() { 
                string.Format("/LocalAddress={0}", localAddress),
            };

            // The peer address is passed only when joining the mesh, so its text is ignored
            // otherwise.
            if (asPeer)
            {
                commandLineArguments.Add(string.Format("/PeerAddress={0}", peerAddress));
            }

            // UseNewContext makes the installer write a fresh log. Commit must follow a successful
            // Install, and a failed Install is rolled back, because an install that is neither
            // committed nor rolled back is left incomplete.
            using (var installer = new AssemblyInstaller("WakeOnLanServiceHost.exe", commandLineArguments.ToArray()) { UseNewContext = true })
            {
                try
                {
                    installer.Install(savedState);
                }
                catch
                {
                    installer.Rollback(savedState);
                    throw;
                }
                installer.Commit(savedState);
            }
        }

        public void UninstallService()
        {
            var savedState = new Hashtable();

            // No arguments are needed to uninstall; a new empty saved state is passed because none
            // is kept from the install.
            using (var installer = new AssemblyInstaller("WakeOnLanServiceHost.exe", null) { UseNewContext = true })
            {
                installer.Uninstall(savedState);
            }
        }
    }
}
