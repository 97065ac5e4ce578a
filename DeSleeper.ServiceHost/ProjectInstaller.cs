/*
 * Registers the Wake On Lan proxy as an automatically starting Windows service under the
 * LocalSystem account, and writes its endpoint addresses into the service's configuration file
 * during installation. Before the service and process installers run, the BeforeInstall handler
 * reads the optional LocalAddress and PeerAddress installer parameters. It parses each one as an
 * absolute URI and hands the result to a ConfigurationBuilder, then saves the configuration.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Configuration.Install;
using System.Reflection;
using System.ServiceProcess;
using DeSleeper.Service;
using NLog;

namespace DeSleeper.ServiceHost
{
    [RunInstaller(true)]

    public class ProjectInstaller : Installer
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller;
        private System.ServiceProcess.ServiceInstaller serviceInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        private void ProjectInstaller_BeforeInstall(object sender, InstallEventArgs e)
        {
            // Opens the .config file that belongs to this assembly's executable rather than the
            // installer host's, so the settings land where the service will read them.
            var configuration = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Reflection.Assembly.GetExecutingAssembly().Location);

            var configurationBuilder = new ConfigurationBuilder(configuration);
            Uri uriWakeUpService = null;

            // A missing or unparsable LocalAddress both leave uriWakeUpService null, and
            // SetupWakeUpService is called either way; only the unparsable case is logged.
            if (Context.Parameters.ContainsKey("LocalAddress") && !Uri.TryCreate(Context.Parameters["LocalAddress"], UriKind.Absolute, out uriWakeUpService))
            {
                _logger.Warn("Local Address [{0}] was not valid, installing with default address.", Context.Parameters["LocalAddress"]);
            }
            configurationBuilder.SetupWakeUpService(uriWakeUpService);

            // The peer service is set up only when PeerAddress was supplied; an unparsable value
            // still calls SetupPeerService, but with a null URI.
            if (Context.Parameters.ContainsKey("PeerAddress"))
            {
                Uri uriPeer;
                if (!Uri.TryCreate(Context.Parameters["PeerAddress"], UriKind.Absolute, out uriPeer))
                {
                    _logger.Warn("Peer Address [{0}] was not valid, installing with default address.", Context.Parameters["PeerAddress"]);
                }

                configurationBuilder.SetupPeerService(uriPeer);
            }

            // Nothing is written to disk until this call, so both setup calls above must come
            // first.
            configurationBuilder.Save();
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Install Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller
            // 
            this.serviceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;
            // 
            // serviceInstaller
            // 
            this.serviceInstaller.Description = "Sends wake-up requests to nearby machines.";
            this.serviceInstaller.DisplayName = "Wake On Lan Proxy Service";
            this.serviceInstaller.ServiceName = "WakeOnLanProxyService";
            this.serviceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller,
            this.serviceInstaller});
            this.BeforeInstall += new System.Configuration.Install.InstallEventHandler(this.ProjectInstaller_BeforeInstall);
        }
        #endregion

        #endregion
    }
}
