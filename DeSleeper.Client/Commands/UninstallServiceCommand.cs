/*
 * Removes the deSleeper service from the local machine and from remote targets. When the targets
 * include the local machine, OnExecute first stops and uninstalls the local service.
 * uninstallRemote then runs the installer's uninstall command on each remote machine that reports
 * the service as installed. Remote failures are collected per machine and thrown together at the
 * end, while a local failure propagates at once and the remote pass is never reached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using DeSleeper.Client.Installation;
using DeSleeper.Client.Threading;
using DeSleeper.Library;
using DeSleeper.Library.Tasks;

namespace DeSleeper.Client.Commands
{
    public class UninstallServiceCommand : AsyncCommand
    {
        public override string Text
        {
            get { return "uninstall"; }
        }

        protected override void OnExecute(object parameter)
        {
            InstallServiceParameters serviceParameters = parameter as InstallServiceParameters;
            if(serviceParameters.InstallTargets.IncludesLocal)
            {
                Installer localInstaller = new Installer();
                localInstaller.StopService();
                localInstaller.UninstallService();
            }
            uninstallRemote(serviceParameters);
        }

        private void uninstallRemote(InstallServiceParameters serviceParameters)
        {
            List<Exception> exceptions = new List<Exception>();
            InstallTargets targets = serviceParameters.InstallTargets;

            foreach(string machineName in targets.CompatibleAndUnknownRemote)
            {
                try
                {
                    // Machines without the service are skipped without being counted as errors.
                    if(!Installer.IsInstalled(machineName))
                    {
                        continue;
                    }

                    Installer remoteProcessInstaller = new Installer();
                    {
                        // The start info comes from a local Installer but is launched on the
                        // remote machine, and the call waits for that process to exit.
                        ProcessStartInfo startInfo = remoteProcessInstaller.GetUninstallInfo();
                        startInfo.CreateNoWindow = true;

                        RemoteProcess uninstallProcess = RemoteProcess.Start(startInfo, machineName);
                        uninstallProcess.WaitForExit();
                    }
                }
                catch(Exception e)
                {
                    addException(exceptions, machineName, e);
                }
            }

            // Errors are reported the same way as in configuration: one failure is wrapped again,
            // and several become an AggregateException.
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
        /// For an InstallServiceParameters, the command is enabled only when it reports the service
        /// as installed; any other parameter, including null, falls back to the base rule.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            InstallServiceParameters serviceParameters = parameter as InstallServiceParameters;
            if(serviceParameters == null)
            {
                return base.CanExecute(parameter);
            }

            return serviceParameters.IsInstalled;
        }

        private void addException(ICollection<Exception> exceptions, string machineName, Exception exception)
        {
            String error = String.Format("An error occurred while attempting to uninstall the deSleeper service on {0}.", machineName);
            exceptions.Add(new SelfFlatteningException(error, exception));
        }
    }
}
