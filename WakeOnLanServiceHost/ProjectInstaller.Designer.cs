using System;
using System.ComponentModel;
using System.Configuration;
using System.ServiceProcess;
using NLog;
using DeSleeper.Service;

namespace WakeOnLanServiceHost
{
    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private IContainer components;
        private ServiceProcessInstaller serviceProcessInstaller;
        private ServiceInstaller serviceInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.serviceProcessInstaller = new ServiceProcessInstaller();
            this.serviceInstaller = new ServiceInstaller();
            this.serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;
            this.serviceInstaller.Description = "Sends wake-up requests to nearby machines.";
            this.serviceInstaller.DisplayName = "Wake On Lan Proxy Service";
            this.serviceInstaller.ServiceName = "WakeOnLanProxyService";
            this.serviceInstaller.StartType = ServiceStartMode.Automatic;
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
                this.serviceProcessInstaller,
                this.serviceInstaller});
            this.BeforeInstall += new System.Configuration.Install.InstallEventHandler(this.ProjectInstaller_BeforeInstall);
        }

        private void ProjectInstaller_BeforeInstall(object sender, System.Configuration.Install.InstallEventArgs e)
        {
            var configuration = ConfigurationManager.OpenExeConfiguration(System.Reflection.Assembly.GetExecutingAssembly().Location);
            var configurationBuilder = new ConfigurationBuilder(configuration);

            Uri localAddress = null;
            if (Context.Parameters.ContainsKey("LocalAddress") && !Uri.TryCreate(Context.Parameters["LocalAddress"], UriKind.Absolute, out localAddress))
            {
                _logger.Warn("Local Address [{0}] was not valid, installing with default address.", Context.Parameters["LocalAddress"]);
            }
            configurationBuilder.SetupWakeUpService(localAddress);

            if (Context.Parameters.ContainsKey("PeerAddress"))
            {
                Uri peerAddress;
                if (!Uri.TryCreate(Context.Parameters["PeerAddress"], UriKind.Absolute, out peerAddress))
                {
                    _logger.Warn("Peer Address [{0}] was not valid, installing with default address.", Context.Parameters["PeerAddress"]);
                }
                configurationBuilder.SetupPeerService(peerAddress);
            }

            configurationBuilder.Save();
        }
    }
}
