/*
 * Runs as a Windows service that hosts WakeUpService through WCF. OnStart opens the host first,
 * then, where each is configured, starts the proxy register locally and takes wake-up requests
 * from the cloud account. OnStop closes the host and stops the proxy register, logging and
 * rethrowing any failure. The host field is the state that the two calls share: OnStart sets it
 * and OnStop reads it.
 */
using System;
using System.ComponentModel;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using NLog;
using DeSleeper.Service;

namespace WakeOnLanServiceHost
{
    public class WakeOnLanProxyService : ServiceBase
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public WakeOnLanProxyService()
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
            this.ServiceName = "WakeOnLanProxyService";
        }

        private IContainer components;
        private ServiceHost _serviceHost;

        protected override void OnStart(string[] args)
        {
            try
            {
                _serviceHost = new ServiceHost(typeof(WakeUpService));
                _serviceHost.Open();
                logger.Info("WakeUp Service started at {0}", string.Join(", ", _serviceHost.BaseAddresses));

                // A proxy register failure is only logged, so the wake-up host opened above keeps
                // serving and the service still starts.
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
                    // This check sits in its own try block, so cloud registration is still tried
                    // when the local proxy register failed to start.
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
                // Rethrowing makes the service control manager see the start as failed instead of
                // running without an endpoint.
                throw;
            }
        }

        protected override void OnStop()
        {
            try
            {
                // The host is null if its constructor threw in OnStart, and Close is skipped
                // unless it reached the Opened state.
                if (_serviceHost != null && _serviceHost.State == CommunicationState.Opened)
                {
                    _serviceHost.Close();
                }
                // Stop runs whether or not the host was open, so a proxy register started in
                // OnStart is stopped either way.
                ProxyRegister.Stop();
                logger.Info("Service stopped");
            }
            catch (Exception e)
            {
                logger.ErrorException("Failure stopping service: ", e);
                throw;
            }
        }

        /// <summary>
        /// The event is created unsignaled, so WaitOne on it blocks until Set is called.
        /// </summary>
        public static ManualResetEvent _pause = new ManualResetEvent(false);
    }
}
