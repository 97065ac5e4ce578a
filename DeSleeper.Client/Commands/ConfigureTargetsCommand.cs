/*
 * Pushes power and wake-on-LAN settings to several machines by running XPowerCfg.exe on each one,
 * either locally or through RemoteProcess. OnExecute walks the compatible and unknown remote
 * targets of a ConfigureTargetsParameters. For each machine it stages the service files and then
 * calls schedulePowerConfig, which builds the command line with appendTimeout and chooses a local
 * or remote launch. addException wraps and collects each machine's failure, so one bad machine
 * does not stop the rest, and all failures are thrown together once the loop ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using DeSleeper.Client.Installation;
using DeSleeper.Client.Threading;
using DeSleeper.Library;
using DeSleeper.Library.Tasks;

namespace DeSleeper.Client.Commands
{
    internal class ConfigureTargetsCommand : AsyncCommand
    {
        public override string Text
        {
            get { return "configuration of precache hosts"; }
        }

        protected override void OnExecute(object parameter)
        {
            List<Exception> exceptions = new List<Exception>();
            Installer installer = new Installer();

            ConfigureTargetsParameters args = parameter as ConfigureTargetsParameters;
            // When neither option is set, nothing is staged or run and the method returns without
            // error.
            if(args.EnableWakeOnLan || args.ConfigurePowerSettings)
            {
                foreach(string machineName in args.Targets.CompatibleAndUnknownRemote)
                {
                    try
                    {
                        // Staging comes before scheduling on the same machine; an exception from
                        // either skips the rest of that machine only.
                        installer.StageServiceFiles(machineName);
                        schedulePowerConfig(machineName, args);
                    }
                    catch(Exception e)
                    {
                        addException(exceptions, machineName, e);
                    }
                }
            }

            // A single failure is rethrown, wrapped once more with an empty message, and several
            // become one AggregateException; with no failures the command completes normally.
            if(exceptions.Count == 1)
            {
                throw new SelfFlatteningException(String.Empty, exceptions[0]);
            }
            else if(exceptions.Count > 1)
            {
                throw new AggregateException(exceptions);
            }
        }

        private void schedulePowerConfig(string machineName, ConfigureTargetsParameters args)
        {
            // Example: power settings on, with idle 00:10:00, disk null and video 00:05:00, plus
            // wake-on-LAN, gives " -standby-timeout 00:10:00 -monitor-timeout 00:05:00
            // -enable-wakeonlan".
            StringBuilder commandArguments = new StringBuilder();
            if(args.ConfigurePowerSettings)
            {
                appendTimeout( commandArguments, "standby", args.MaximumIdleTimeout );
                appendTimeout( commandArguments, "disk", args.MaximumHardDriveTimeout );
                appendTimeout( commandArguments, "monitor", args.MaximumVideoTimeout );
            }

            if(args.EnableWakeOnLan)
            {
                commandArguments.Append(" -enable-wakeonlan");
            }

            var startInfo = new ProcessStartInfo
                                {
                                    FileName = "XPowerCfg.exe",
                                    WorkingDirectory = @"C:\Program Files\deSleeper",
                                    Arguments = commandArguments.ToString(),
                                    CreateNoWindow = true
                                };

            // A null or empty name, or "localhost" in any letter case, runs the tool on this
            // machine from the fixed working directory; any other name is treated as remote.
            if(String.IsNullOrEmpty(machineName) || String.Equals("localhost", machineName, StringComparison.InvariantCultureIgnoreCase))
            {
                using (Process process = Process.Start(startInfo))
                {
                    // Blocks until the tool exits, then passes ThrowOn a predicate that treats any
                    // nonzero exit code as a failure.
                    process.WaitForExit();

                    process.ThrowOn( errorCode=>errorCode!=0 );
                }
            }
            else
            {
                // On a remote machine the bare file name is joined onto that machine's remote
                // service file location to give a full path.
                startInfo.FileName = Path.Combine(Installer.GetRemoteServiceFileLocation(machineName), startInfo.FileName);
                var process = RemoteProcess.Start(startInfo, machineName);
                process.WaitForExit();

                process.ThrowOn( errorCode => errorCode != 0 );
            }            
        }

        /// <summary>
        /// Adds a timeout value argument if a value is specified.
        /// </summary>
        private void appendTimeout(StringBuilder commandArguments, string type, TimeSpan? value)
        {
            // A null timeout adds nothing, so that setting is left out of the command line; a
            // value is written in TimeSpan's default format, e.g. 00:10:00.
            if(value != null)
            {
                commandArguments.AppendFormat( " -{0}-timeout {1}", type, value );
            }
        }

        private void addException(ICollection<Exception> exceptions, string machineName, Exception exception)
        {
            String error = String.Format("An error occurred while attempting to configure settings on {0}.", machineName);
            exceptions.Add(new SelfFlatteningException(error, exception));
        }
    }
}
