/*
 * Installs and starts the service on this machine when the targets include it, then on each remote
 * target that has a suitable .NET Framework or could not be checked. A local failure ends the run
 * before any remote machine is tried. A remote failure is recorded for that machine, and the loop
 * goes on to the rest. The recorded failures are thrown together once the loop ends. It runs on
 * AsyncCommand's worker thread with a frozen copy of the parameters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceProcess;
using DeSleeper.Client.Installation;
using DeSleeper.Client.Threading;
using DeSleeper.Library;
using DeSleeper.Library.Tasks;

namespace DeSleeper.Client.Commands
{
    /// <summary>
    /// Installs the deSleeper service here when the local machine is a target, then on each
    /// remote target, and starts it. Where it is installed already, it is removed first, so that
    /// the new addresses are taken (the page's Reinstall).
    /// </summary>
    public class InstallServiceCommand : AsyncCommand
    {
        private const string ServiceName = "WakeOnLanProxyService";

        public override string Text
        {
            get { return "install"; }
        }

        protected override void OnExecute(object parameter)
        {
            InstallServiceParameters serviceParameters = parameter as InstallServiceParameters;
            if(serviceParameters.InstallTargets.IncludesLocal)
            {
                Installer localInstaller = new Installer();
                // StopService waits until the service reports Stopped, so the uninstall never runs
                // against a running service.
                if(serviceParameters.IsInstalled)
                {
                    localInstaller.StopService();
                    localInstaller.UninstallService();
                }
                localInstaller.InstallService(serviceParameters.LocalUri, serviceParameters.RegisterWithMesh, serviceParameters.MeshUri);
                // The local service is started through its machine name, the same way the remote
                // ones are.
                startService(Environment.MachineName);
            }
            installRemote(serviceParameters);
        }

        private void installRemote(InstallServiceParameters serviceParameters)
        {
            List<Exception> exceptions = new List<Exception>();
            // Each name is checked for .NET as it is enumerated. Machines found to have an older
            // framework are skipped without any error.
            foreach(string machineName in serviceParameters.InstallTargets.CompatibleAndUnknownRemote)
            {
                try
                {
                    Installer remoteInstaller = new Installer();
                    // The old service is removed before its files are replaced.
                    if(Installer.IsInstalled(machineName))
                    {
                        // runRemote waits for the process and throws on a nonzero exit code. A
                        // failed uninstall therefore skips staging and installing on that machine.
                        runRemote(remoteInstaller.GetUninstallInfo(), machineName);
                    }

                    // The installers run there on the staged files.
                    remoteInstaller.StageServiceFiles(machineName);
                    runRemote(remoteInstaller.GetInstallInfo(serviceParameters.LocalUri, serviceParameters.RegisterWithMesh, serviceParameters.MeshUri), machineName);
                    startService(machineName);
                }
                catch(Exception e)
                {
                    String error = String.Format("An error occurred while attempting to install the deSleeper service on {0}.", machineName);
                    exceptions.Add(new SelfFlatteningException(error, e));
                }
            }

            // With one failing machine, that machine's error is wrapped alone. With two, both are
            // thrown in one AggregateException.
            if(exceptions.Count == 1)
            {
                throw new SelfFlatteningException(String.Empty, exceptions[0]);
            }
            else if(exceptions.Count > 1)
            {
                throw new AggregateException(exceptions);
            }
        }

        /// <summary>
        /// The start info's paths refer to the install folder as seen on the remote machine, not to
        /// files here.
        /// </summary>
        private static void runRemote(ProcessStartInfo startInfo, string machineName)
        {
            startInfo.CreateNoWindow = true;
            RemoteProcess process = RemoteProcess.Start(startInfo, machineName);
            process.WaitForExit();
            process.ThrowOn(errorCode => errorCode != 0);
        }

        private static void startService(string machineName)
        {
            using(ServiceController service = new ServiceController(ServiceName, machineName))
            {
                service.Start();
            }
        }
    }
}
