using System;
using System.Windows;
using System.Windows.Controls;
using WakeOnLan;
using System.Threading;

using WakeOnLanClient.WakeOnLanService;
using NLog;
using System.Windows.Threading;

namespace WakeOnLanClient
{
    /// <summary>
    /// Interaction logic for WakeUpDialog.xaml
    /// </summary>
    public partial class WakeUpDialog : Page
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Defaults to true to match the host name box being empty when the page opens.
        /// </summary>
        public static readonly DependencyProperty UsingHostNameProperty = DependencyProperty.Register("UsingHostName", typeof(bool), typeof(WakeUpDialog), new UIPropertyMetadata(true));
        /// <summary>
        /// Determines whether or not the Host Name text box is empty.
        /// </summary>
        public bool UsingHostName
        {
            get { return (bool)GetValue(UsingHostNameProperty); }
            set { SetValue(UsingHostNameProperty, value); }
        }


        /// <summary>
        /// Default Constructor
        /// </summary>
        public WakeUpDialog()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Click event handler for <c>wakeUpButton</c>.
        /// </summary>
        /// <param>object</param>
        /// <param>RoutedEventArgs</param>
        private void wakeUpButton_Click(object sender, RoutedEventArgs e)
        {
            // Read the text boxes here, on the UI thread, because the work below runs on a pool
            // thread that must not touch controls.
            string hostNameText = hostName.Text;
            string macAddressText = macAddress.Text;
            string proxyAddressText = proxyAddress.Text;

            // Validation runs on the worker too, so a bad entry comes back through
            // _handleException like a service failure, and the button is re-enabled either way.
            _performWorkItem("Wake Up", () =>
            {
                // A non-empty host name takes priority, and the MAC address text is then ignored
                // even if filled in.
                if (!string.IsNullOrEmpty(hostNameText))
                {
                    // CheckHostName rejects text that is neither a DNS name nor an IP address.
                    // TryCreate below then also requires it to parse as a URI.
                    if (Uri.CheckHostName(hostNameText) == UriHostNameType.Unknown)
                    {
                        throw new InvalidOperationException("Invalid Host Name.");
                    }

                    Uri testUri;
                    if (!Uri.TryCreate(hostNameText, UriKind.RelativeOrAbsolute, out testUri))
                    {
                        throw new InvalidOperationException("Invalid Host Name");
                    }
                }
                else if (!WakeOnLanHelper.ValidateMacAddress(macAddressText))
                {
                    throw new InvalidOperationException("Invalid MAC Address");
                }

                WakeUpServiceClient client = new WakeUpServiceClient();

                // An empty proxy leaves the client on its configured endpoint.
                if (!string.IsNullOrEmpty(proxyAddressText))
                {
                    // Only absolute URIs are accepted, because EndpointAddress needs one.
                    if (!Uri.IsWellFormedUriString(proxyAddressText, UriKind.Absolute))
                    {
                        throw new InvalidOperationException("Invalid Proxy Address");
                    }

                    client.Endpoint.Address = new System.ServiceModel.EndpointAddress(proxyAddressText);
                }

                // This decides on the same emptiness test as the validation above, so the MAC path
                // is only taken once the MAC address has been validated. The client is closed after
                // the call, or aborted when it fails, so no session stays open.
                try
                {
                    if (string.IsNullOrEmpty(hostNameText))
                    {
                        client.WakeUp(macAddressText);
                    }
                    else
                    {
                        client.WakeUpByHostName(hostNameText);
                    }
                    client.Close();
                }
                catch
                {
                    client.Abort();
                    throw;
                }
            });
        }


        /// <summary>
        /// Worker item to handle block working tasks and running them in a separate thread.
        /// </summary>
        /// <param>string</param>
        /// <param>Action</param>
        private void _performWorkItem(string actionName, Action action)
        {
            try
            {
                _setProgress(actionName);
                // The button is disabled before the work is queued so a second click cannot start
                // another request. Both completion handlers re-enable it.
                _disableButtons();

                // Every exception inside the worker must be caught here, since an unhandled one on
                // a pool thread ends the process. Results are marshalled back with
                // Dispatcher.Invoke because the handlers update controls.
                ThreadPool.QueueUserWorkItem((obj) =>
                    {
                        try
                        {
                            action();
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => _handleSuccess(actionName)));
                        }
                        catch (Exception ex)
                        {
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() => _handleException(actionName, ex)));
                        }
                    }
                );
            }
            catch (Exception ex)
            {
                // Covers failures before or while queuing. It is already on the UI thread, so it
                // is called directly.
                _handleException(actionName, ex);
            }
        }


        /// <summary>
        /// Anytime a WorkItem is completed without any exceptions, this method will be called.
        /// </summary>
        /// <param>String</param>
        private void _handleSuccess(string actionName)
        {
            errorTextBlock.Text = string.Format("{0} successful.", actionName);
            errorTextBlock.State = LastActionState.Ready;

            _resetButtons();
        }


        /// <summary>
        /// Anytime a WorkItem is completed but with exceptions, this method will be called.
        /// </summary>
        /// <param>String</param>
        /// <param>Exception</param>
        private void _handleException(string actionName, Exception ex)
        {
            // Log the full exception, while the user is shown only its message.
            _logger.LogException(LogLevel.Error, string.Format("{0}  failed.", actionName), ex);

            errorTextBlock.Text = ex.Message;
            errorTextBlock.State = LastActionState.Error;

            _resetButtons();
        }

        /// <summary>
        /// This method changes the <c>wakeUpButton</c>'s state to enabled.
        /// </summary>
        private void _resetButtons()
        {
            wakeUpButton.IsEnabled = true;
        }

        /// <summary>
        /// This method changes the <c>wakeUpButton</c>'s state to disabled.
        /// </summary>
        private void _disableButtons()
        {
            wakeUpButton.IsEnabled = false;
        }


        /// <summary>
        /// This method changes the state of <c>errorTextBlock</c> to in progress mode with a specific name.
        /// </summary>
        /// <param>string</param>
        private void _setProgress(string actionName)
        {
            errorTextBlock.Text = string.Format("Performing {0} ...", actionName);
            errorTextBlock.State = LastActionState.InProgress;
        }

        /// <summary>
        /// Click event handler for <c>installServiceButton</c>.
        /// </summary>
        /// <param>object</param>
        /// <param>RoutedEventArgs</param>
        private void installServiceButton_Click(object sender, RoutedEventArgs e)
        {
            // Simply navigate to the service page.
            NavigationService.Navigate(new Uri("ServicePage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// TextChanged event handler for <c>hostName</c>.
        /// </summary>
        /// <param>object</param>
        /// <param>TextChangedEventArgs</param>
        private void hostName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // True means the host name box is empty. The MAC address box binds its IsEnabled to
            // this, so it is editable only while no host name is typed.
            UsingHostName = string.IsNullOrEmpty(hostName.Text);
        }
    }
}
