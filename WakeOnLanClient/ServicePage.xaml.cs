/*
 * Installs, reinstalls and uninstalls the Windows service named WakeOnLanProxyService, using
 * Installer to register it and ServiceController to stop and start it. Each button handler reads
 * the form values on the UI thread and hands a work item to _performWorkItem. That method disables
 * both buttons, runs the work on a thread-pool thread and sends the outcome back through the
 * Dispatcher. Success and failure both end in _setInstalled, which checks again whether the
 * service exists and resets the buttons to match.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace WakeOnLanClient
{
    /// <summary>
    /// Interaction logic for ServicePage.xaml
    /// </summary>
    public partial class ServicePage : Page
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        public ServicePage()
        {
            InitializeComponent();

            _setInstalled();
        }

        public static readonly DependencyProperty IsInstalledProperty =
            DependencyProperty.Register("IsInstalled",
                                        typeof(bool),
                                        typeof(ServicePage),
                                        new UIPropertyMetadata(false));

        public bool IsInstalled
        {
            get { return (bool)GetValue(IsInstalledProperty); }
            set { SetValue(IsInstalledProperty, value); }
        }

        private void installServiceButton_Click(object sender, RoutedEventArgs e)
        {
            // Control values are read here because the work item runs on a thread-pool thread, and
            // WPF controls and dependency properties throw when touched from another thread.
            var isInstalled = IsInstalled;
            var localAddress = localURI.Text;
            var meshAddress = meshURI.Text;
            var shouldRegisterWithMesh = registerWithMesh.IsChecked.Value;

            _performWorkItem("install", () =>
                {
                    var installer = new Installer();

                    // An existing service is stopped and removed first so that reinstalling can
                    // take the new addresses; a running one would only be marked for deletion.
                    if (isInstalled)
                    {
                        // Single throws if no service or more than one has this name, and the work
                        // item's catch passes that exception on to _handleException.
                        using (var running = ServiceController.GetServices().Single(value => string.Equals(value.ServiceName, "WakeOnLanProxyService", StringComparison.Ordinal)))
                        {
                            if (running.Status == ServiceControllerStatus.Running)
                            {
                                running.Stop();
                                // WaitForStatus has no timeout, so the worker thread blocks until
                                // the service reports Stopped.
                                running.WaitForStatus(ServiceControllerStatus.Stopped);
                            }
                        }
                        installer.UninstallService();
                    }
                    
                    // shouldRegisterWithMesh decides whether meshAddress is passed on as
                    // /PeerAddress; when the box is unchecked, the mesh text is ignored.
                    installer.InstallService(localAddress, shouldRegisterWithMesh, meshAddress);

                    using (var service = ServiceController.GetServices().Single(value => string.Equals(value.ServiceName, "WakeOnLanProxyService", StringComparison.Ordinal)))
                    {
                        // Start only issues the start request, so success is reported without
                        // waiting for the service to reach Running.
                        service.Start();
                    }
                });
        }

        private void uninstallServiceButton_Click(object sender, RoutedEventArgs e)
        {
            _performWorkItem("uninstall", () =>
                {
                    using (var service = ServiceController.GetServices().Single(value => string.Equals(value.ServiceName, "WakeOnLanProxyService", StringComparison.Ordinal)))
                    {
                        // This path stops the service but does not wait for Stopped before
                        // UninstallService runs.
                        if (service.Status == ServiceControllerStatus.Running)
                        {
                            service.Stop();
                        }
                    }

                    var installer = new Installer();
                    installer.UninstallService();
                });
        }

        /// <summary>
        /// actionName only fills the messages: "install" gives "Performing install ..." and then
        /// "Service install successful.".
        /// </summary>
        private void _performWorkItem(string actionName, Action action)
        {
            try
            {
                _setProgress(actionName);
                _disableButtons();

                // If queuing itself throws, the outer catch reports it directly on the UI thread;
                // exceptions thrown inside the work item never reach that catch, so the inner
                // catch forwards them.
                ThreadPool.QueueUserWorkItem(
                    obj =>
                        {
                            try
                            {
                                action();
                                // Dispatcher.Invoke blocks the worker until the UI thread has run
                                // the handler; success is posted at Background priority and
                                // failure at Normal.
                                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, 
                                    new Action(() => _handleSuccess(actionName)));
                            }
                            catch (Exception ex)
                            {
                                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                        new Action(() => _handleException(actionName, ex)));
                            }
                        });
            }
            catch (Exception e)
            {
                _handleException(actionName, e);
            }
        }

        private void _disableButtons()
        {
            uninstallServiceButton.IsEnabled = false;
            installServiceButton.IsEnabled = false;
        }

        private void _setInstalled()
        {
            // The ordinal comparison needs the exact name, case included.
            IsInstalled = ServiceController.GetServices().Any(value => string.Equals(value.ServiceName, "WakeOnLanProxyService", StringComparison.Ordinal));

            // Install stays enabled in both cases and reads Reinstall when the service exists;
            // Uninstall is enabled only then.
            installServiceButton.IsEnabled = true;

            if (IsInstalled)
            {
                uninstallServiceButton.IsEnabled = true;
                installServiceButton.Content = "Reinstall"; 
            }
            else
            {
                uninstallServiceButton.IsEnabled = false;
                installServiceButton.Content = "Install"; 
            }
        }

        private void _setProgress(string actionName)
        {
            errorTextBlock.Text = string.Format("Performing {0} ...", actionName);
            errorTextBlock.State = LastActionState.InProgress;
        }

        private void _handleSuccess(string actionName)
        {
            errorTextBlock.Text = string.Format("Service {0} successful.", actionName);
            errorTextBlock.State = LastActionState.Ready;

            _setInstalled();
        }

        private void _handleException(string actionName, Exception ex)
        {
            _logger.LogException(NLog.LogLevel.Error, string.Format("Service failed to {0}.", actionName), ex);
            errorTextBlock.Text = ex.Message;
            errorTextBlock.State = LastActionState.Error;

            // The buttons are reset from the actual service state, because a failure part way
            // through can leave the service installed, removed or unchanged.
            _setInstalled();
        }
    }
}
