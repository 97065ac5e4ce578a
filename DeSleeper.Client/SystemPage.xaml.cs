/*
 * A WPF page that runs two asynchronous commands, one enabling wake-on-LAN and one setting the
 * sleep state, and reports their progress in a shared status text block. Both commands share one
 * pair of handlers: the starting handler shows an in-progress message, and the completion handler
 * shows success or the error, refreshes the "_interfaces" data provider and re-applies the two
 * checkbox bindings. The commands and power scheme must exist before InitializeComponent, and the
 * bindings can only be captured after it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DeSleeper.Client.Commands;
using DeSleeper.Client.Threading;
using DeSleeper.Client.ViewModel;
using System.ComponentModel;
using DeSleeper.Library;
using DeSleeper.Library.PowerManagement;
using NLog;

namespace DeSleeper.Client
{
    /// <summary>
    /// Interaction logic for SystemPage.xaml
    /// </summary>
    public partial class SystemPage : Page
    {
        static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Copies of the IsChecked bindings declared in XAML, kept so executionComplete can attach
        /// them to the checkboxes again after each command.
        /// </summary>
        readonly BindingBase _wakeOnLanEnabledBinding;
        readonly BindingBase _wakeOnlyForMagicBinding;

        public SystemPage()
        {
            // Set before InitializeComponent, so that the bindings to them find them.
            EnableWakeOnLanCommand = new EnableWakeOnLanCommand();
            EnableWakeOnLanCommand.ExecutionStarting += executionStarting;
            EnableWakeOnLanCommand.ExecutionComplete += executionComplete;
            SetSleepStateCommand = new SetSleepStateCommand();
            SetSleepStateCommand.ExecutionStarting += executionStarting;
            SetSleepStateCommand.ExecutionComplete += executionComplete;
            // Read once when the page is built; the private setter means this page never swaps in
            // another scheme object later.
            PowerScheme = PowerScheme.GetCurrent();

            InitializeComponent();

            // Because sometimes the Is Checked value is wrong.
            _wakeOnLanEnabledBinding = BindingOperations.GetBinding(wakeOnLanEnabled, CheckBox.IsCheckedProperty);
            _wakeOnlyForMagicBinding = BindingOperations.GetBinding(wakeOnlyForMagic, CheckBox.IsCheckedProperty);
        }

        public EnableWakeOnLanCommand EnableWakeOnLanCommand { get; private set; }

        public SetSleepStateCommand SetSleepStateCommand { get; private set; }

        /// <summary>
        /// The active power scheme: sleepTimeout edits its AC sleep timeout, and updateButton
        /// writes it through SetSleepStateCommand.
        /// </summary>
        public PowerScheme PowerScheme { get; private set; }

        /// <summary>
        /// Runs just before a command's background work begins; the status text keeps this message
        /// until executionComplete replaces it.
        /// </summary>
        private void executionStarting(object sender, EventArgs e)
        {
            // Both handlers expect an AsyncCommand sender; any other sender leaves command null and
            // reading Text throws.
            AsyncCommand command = sender as AsyncCommand;
            errorTextBlock.Text = string.Format("Performing {0} ...", command.Text);
            errorTextBlock.State = LastActionState.InProgress;
        }

        private void executionComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            AsyncCommand command = sender as AsyncCommand;

            // A non-null Error means the background work threw; that exception is shown instead of
            // the success text.
            if (e.Error == null)
            {
                handleSuccess(command.Text);
            }
            else
            {
                handleException(command.Text, e.Error);
            }

            // Refresh the interfaces.
            var iProvider = FindResource("_interfaces") as ObjectDataProvider;
            if (iProvider != null)
                iProvider.Refresh();

            // This seems to fix the checkbox states.
            BindingOperations.SetBinding(wakeOnLanEnabled, CheckBox.IsCheckedProperty, _wakeOnLanEnabledBinding);
            BindingOperations.SetBinding(wakeOnlyForMagic, CheckBox.IsCheckedProperty, _wakeOnlyForMagicBinding);
        }


        /// <summary>
        /// Reached only when the command finished without an error.
        /// </summary>
        private void handleSuccess(string actionName)
        {
            errorTextBlock.Text = String.Format(
                "{0} successful.",
                actionName);
            errorTextBlock.State = LastActionState.Ready;
        }

        private void handleException(string actionName, Exception ex)
        {
            // The full exception, including its stack, goes to the log under the action name.
            _logger.LogException(LogLevel.Error, string.Format("{0}  failed.", actionName), ex);
          
            // Only the exception's message reaches the page.
            errorTextBlock.Text = ex.Message;
            errorTextBlock.State = LastActionState.Error;
        }
    }
}
