using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace DeSleeper.Client.Installation
{
    /// <summary>
    /// Installs, stops and removes the deSleeper service (WakeOnLanProxyService of
    /// DeSleeper.ServiceHost.exe) and puts its files on other machines. The service files are
    /// resolved against the current working directory, as MainPage's check for them is.
    /// </summary>
    public class Installer
    {
        private const string ServiceName = "WakeOnLanProxyService";
        private const string ServiceExecutable = "DeSleeper.ServiceHost.exe";
        private const string PowerConfigExecutable = "XPowerCfg.exe";

        /// <summary>
        /// The install folder on every target; ConfigureTargetsCommand runs XPowerCfg.exe there.
        /// </summary>
        private const string InstallFolder = @"C:\Program Files\deSleeper";

        /// <summary>
        /// Runs the service's installers here; they write the addresses into the service's .config.
        /// </summary>
        public void InstallService(string localAddress, bool asPeer, string peerAddress)
        {
            var savedState = new Hashtable();

            // Commit must follow a successful Install, or the install is left incomplete.
            using (var installer = new AssemblyInstaller(ServiceExecutable, getInstallArguments(localAddress, asPeer, peerAddress).ToArray()) { UseNewContext = true })
            {
                installer.Install(savedState);
                installer.Commit(savedState);
            }
        }

        public void UninstallService()
        {
            var savedState = new Hashtable();

            using (var installer = new AssemblyInstaller(ServiceExecutable, null) { UseNewContext = true })
            {
                installer.Uninstall(savedState);
            }
        }

        public void StopService()
        {
            using (var service = new ServiceController(ServiceName))
            {
                if (service.Status != ServiceControllerStatus.Stopped)
                {
                    service.Stop();
                    service.WaitForStatus(ServiceControllerStatus.Stopped);
                }
            }
        }

        public static bool IsInstalled()
        {
            return ServiceController.GetServices().Any(service => service.ServiceName == ServiceName);
        }

        public static bool IsInstalled(string machineName)
        {
            return ServiceController.GetServices(machineName).Any(service => service.ServiceName == ServiceName);
        }

        /// <summary>
        /// The install folder of the machine as seen from here, through its administrative share.
        /// </summary>
        public static string GetRemoteServiceFileLocation(string machineName)
        {
            return String.Format(@"\\{0}\{1}", machineName, InstallFolder.Replace(':', '$'));
        }

        /// <summary>
        /// Copies the service files (the two programs, the assemblies they use from beside this
        /// client, and their configuration files) into the install folder of the machine.
        /// </summary>
        public void StageServiceFiles(string machineName)
        {
            string location = GetRemoteServiceFileLocation(machineName);
            Directory.CreateDirectory(location);

            foreach (string file in getServiceFiles())
            {
                File.Copy(file, Path.Combine(location, file), true);
            }
        }

        /// <summary>
        /// The install run of the service's installers, to start on a machine whose install folder
        /// holds the service files.
        /// </summary>
        public ProcessStartInfo GetInstallInfo(string localAddress, bool asPeer, string peerAddress)
        {
            var arguments = getInstallArguments(localAddress, asPeer, peerAddress).Select(argument => String.Format("\"{0}\"", argument));
            return getInstallUtilInfo(String.Join(" ", arguments));
        }

        /// <summary>
        /// The uninstall run of the service's installers, to start on a machine whose install
        /// folder holds the service.
        /// </summary>
        public ProcessStartInfo GetUninstallInfo()
        {
            return getInstallUtilInfo("/u");
        }

        /// <summary>
        /// InstallUtil.exe of the framework this client runs on, on the service in the install
        /// folder.
        /// </summary>
        private static ProcessStartInfo getInstallUtilInfo(string options)
        {
            return new ProcessStartInfo
                       {
                           FileName = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "InstallUtil.exe"),
                           Arguments = String.Format("{0} \"{1}\"", options, Path.Combine(InstallFolder, ServiceExecutable)),
                           WorkingDirectory = InstallFolder
                       };
        }

        /// <summary>
        /// The arguments that the service's ProjectInstaller reads. The peer address is passed only
        /// when joining the mesh.
        /// </summary>
        private static List<string> getInstallArguments(string localAddress, bool asPeer, string peerAddress)
        {
            var arguments = new List<string> { String.Format("/LocalAddress={0}", localAddress) };
            if (asPeer)
            {
                arguments.Add(String.Format("/PeerAddress={0}", peerAddress));
            }

            return arguments;
        }

        private static IEnumerable<string> getServiceFiles()
        {
            var files = new List<string>();
            var pending = new Queue<string>(new[] { ServiceExecutable, PowerConfigExecutable });

            while (pending.Count > 0)
            {
                string file = pending.Dequeue();
                // Framework assemblies are not beside the client; every target has them.
                if (files.Contains(file) || !File.Exists(file))
                {
                    continue;
                }

                files.Add(file);
                foreach (AssemblyName reference in Assembly.ReflectionOnlyLoadFrom(file).GetReferencedAssemblies())
                {
                    pending.Enqueue(reference.Name + ".dll");
                }
            }

            var configurations = new[] { ServiceExecutable + ".config", PowerConfigExecutable + ".config", "NLog.config" };
            return files.Concat(configurations.Where(File.Exists));
        }
    }
}
