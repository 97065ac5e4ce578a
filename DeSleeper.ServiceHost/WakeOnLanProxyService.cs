/*
 * Hosts WakeUpService as a Windows service. OnStart opens a WCF ServiceHost for WakeUpService,
 * then starts the local proxy register and the cloud registration only if each is configured. Each
 * of these optional steps has its own try block, so a failure there is logged and the WakeUp host
 * keeps running. A failure while creating or opening the host is logged and rethrown, so the
 * service fails to start. OnStop closes the host and then stops ProxyRegister.
 */
using System;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using NLog;
using DeSleeper.Service;

namespace DeSleeper.ServiceHost
{
    public class WakeOnLanProxyService : ServiceBase
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public static ManualResetEvent _pause = new ManualResetEvent(false);

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Assigned in OnStart and read in OnStop; it stays null if OnStart never ran or threw
        /// before the assignment.
        /// </summary>
        private System.ServiceModel.ServiceHost _serviceHost;


        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ServiceName = "WakeOnLanProxyService";
        }

        #endregion

        public WakeOnLanProxyService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                _serviceHost = new System.ServiceModel.ServiceHost(typeof(WakeUpService));
                _serviceHost.Open();
                // The base addresses are joined with ", ", so a host with two addresses logs them
                // as one comma-separated string.
                logger.Info("WakeUp Service started at {0}", string.Join(", ", _serviceHost.BaseAddresses));

                try
                {
                    if (ProxyRegister.IsConfigured())
                    {
                        ProxyRegister.StartLocally();
                    }
                }
                catch (Exception e)
                {
                    logger.ErrorException("Failure starting proxy register service (WakeUp Service is running): ", e);
                }

                try
                {
                    if (ProxyRegister.IsCloudConfigured())
                    {
                        ProxyRegister.RegisterWithLiveMesh();
                        logger.Info("Taking wake-up requests from the cloud account");
                    }
                }
                catch (Exception e)
                {
                    logger.ErrorException("Failure taking wake-up requests from the cloud (WakeUp Service is running): ", e);
                }
            }
            catch (Exception e)
            {
                logger.ErrorException("Failure starting service: ", e);
                throw;
            }
        }

        protected override void OnStop()
        {
            try
            {
                // The host is closed only if it exists and is in the Opened state.
                if (_serviceHost != null && _serviceHost.State == CommunicationState.Opened)
                {
                    _serviceHost.Close();
                }
                // This call is made whether or not StartLocally or RegisterWithLiveMesh ran in
                // OnStart.
                ProxyRegister.Stop();
                logger.Info("Service stopped");
            }
            catch (Exception e)
            {
                logger.ErrorException("Failure stopping service: ", e);
                throw;
            }
        }
    }
}
