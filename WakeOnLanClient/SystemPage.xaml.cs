/*
 * Lists the machine's relevant network interfaces and toggles Wake-on-LAN on one through
 * EnableWakeOnLanCommand, showing progress in errorTextBlock. The command's ExecutionStarting and
 * ExecutionComplete events are handled only while the page is loaded. When a run completes, the
 * page shows the success or the error, reloads Interfaces and reapplies the two checkbox bindings
 * it saved at construction.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using WakeOnLan;
using WakeOnLanClient.Commands;
using WakeOnLanClient.Threading;

namespace WakeOnLanClient
{
    /// <summary>
    /// Interaction logic for SystemPage.xaml
    /// </summary>
    public partial class SystemPage : Page
    {
        /// <summary>
        /// The default is computed once, when the class is first initialized, and every SystemPage
        /// shares it until Interfaces is set on that instance.
        /// </summary>
        public static readonly DependencyProperty InterfacesProperty =
            DependencyProperty.Register("Interfaces",
                                        typeof(IEnumerable<WakeOnLanNetworkInterface>),
                                        typeof(SystemPage),
                                        new UIPropertyMetadata(WakeOnLanNetworkInterface.GetAllRelevantInterfaces()));

        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        private readonly BindingBase _wakeOnLanEnabledBinding;
        private readonly BindingBase _wakeOnlyForMagicBinding;

        public SystemPage()
        {
            EnableWakeOnLanCommand = new EnableWakeOnLanCommand();

            InitializeComponent();

            Loaded += _loaded;
            Unloaded += _unloaded;

            // The bindings are read after InitializeComponent has created the checkboxes from
            // XAML, and are kept so _executionComplete can reapply them.
            _wakeOnLanEnabledBinding = BindingOperations.GetBinding(wakeOnLanEnabled, CheckBox.IsCheckedProperty);
            _wakeOnlyForMagicBinding = BindingOperations.GetBinding(wakeOnlyForMagic, CheckBox.IsCheckedProperty);
        }

        private void _loaded(object sender, RoutedEventArgs e)
        {
            EnableWakeOnLanCommand.ExecutionStarting += _executionStarting;
            EnableWakeOnLanCommand.ExecutionComplete += _executionComplete;
        }

        private void _unloaded(object sender, RoutedEventArgs e)
        {
            // Unloaded removes exactly the handlers that Loaded added, so a page that is loaded
            // again does not receive each event twice.
            EnableWakeOnLanCommand.ExecutionStarting -= _executionStarting;
            EnableWakeOnLanCommand.ExecutionComplete -= _executionComplete;
        }

        public EnableWakeOnLanCommand EnableWakeOnLanCommand { get; private set; }

        public IEnumerable<WakeOnLanNetworkInterface> Interfaces
        {
            get { return (IEnumerable<WakeOnLanNetworkInterface>)GetValue(InterfacesProperty); }
            set { SetValue(InterfacesProperty, value); }
        }

        private void _executionStarting(object sender, EventArgs e)
        {
            var command = sender as AsyncCommand;

            // sender supplies the wording: with EnableWakeOnLanCommand this reads "Performing
            // Configuration of Wake-On-Lan setting for network adapter ...".
            errorTextBlock.Text = string.Format("Performing {0} ...", command.Text);
            errorTextBlock.State = LastActionState.InProgress;
        }

        private void _executionComplete(object sender, AsyncCommandCompleteEventArgs e)
        {
            var command = sender as AsyncCommand;

            if (e.IsSuccess)
            {
                _handleSuccess(command.Text);
            }
            else
            {
                _handleException(command.Text, e.Exception);
            }

            // The list is reloaded after either outcome, so it shows each adapter's current
            // setting even after a failed change.
            Interfaces = WakeOnLanNetworkInterface.GetAllRelevantInterfaces();

            // Clear select.
            BindingOperations.SetBinding(wakeOnLanEnabled, CheckBox.IsCheckedProperty, _wakeOnLanEnabledBinding);
            BindingOperations.SetBinding(wakeOnlyForMagic, CheckBox.IsCheckedProperty, _wakeOnlyForMagicBinding);
        }

        private void _handleSuccess(string actionName)
        {
            errorTextBlock.Text = string.Format("{0} successful.", actionName);
            errorTextBlock.State = LastActionState.Ready;
        }

        private void _handleException(string actionName, Exception ex)
        {
            // The user sees only the message, while the logger receives the whole exception.
            _logger.LogException(NLog.LogLevel.Error, string.Format("{0}  failed.", actionName), ex);
            errorTextBlock.Text = ex.Message;
            errorTextBlock.State = LastActionState.Error;
        }
    }
}
