/*
 * Runs the service install, uninstall and target-configuration commands in the background and
 * reports each one's progress and result in errorTextBlock. All three commands share the same
 * starting and completion handlers, so the status text always names whichever command raised the
 * event. After every completion, and once at construction, the page re-reads the installed state
 * from Installer, which drives both the IsInstalled property and the install button's label.
 */
#region

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using DeSleeper.Client.Commands;
using DeSleeper.Client.Installation;
using DeSleeper.Client.Threading;
using NLog;

#endregion

namespace DeSleeper.Client
{
	public partial class ServicePage : Page
	{
		private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// A dependency property, so XAML bindings are notified when it changes; it stays false
		/// until setInstalled runs at the end of the constructor.
		/// </summary>
		public static readonly DependencyProperty IsInstalledProperty = DependencyProperty.Register("IsInstalled", typeof (bool),
		                                                                                            typeof (ServicePage), new UIPropertyMetadata(false));
		public bool IsInstalled
		{
			get { return (bool) GetValue(IsInstalledProperty); }
			set { SetValue(IsInstalledProperty, value); }
		}

		public ServicePage()
		{
			// Set before InitializeComponent, so that the buttons' bindings find them.
			InstallServiceCommand = new InstallServiceCommand();
			InstallServiceCommand.ExecutionStarting += executionStarting;
			InstallServiceCommand.ExecutionComplete += executionComplete;
			UninstallServiceCommand = new UninstallServiceCommand();
			UninstallServiceCommand.ExecutionStarting += executionStarting;
			UninstallServiceCommand.ExecutionComplete += executionComplete;
			ConfigureTargetsCommand = new ConfigureTargetsCommand();
			ConfigureTargetsCommand.ExecutionStarting += executionStarting;
			ConfigureTargetsCommand.ExecutionComplete += executionComplete;

			InitializeComponent();
			// Must follow InitializeComponent, because installServiceButton is only assigned
			// there.
			setInstalled();
		}

		public InstallServiceCommand InstallServiceCommand { get; private set; }

		public UninstallServiceCommand UninstallServiceCommand { get; private set; }

		/// <summary>
		/// Typed as its base: the command class is internal, and bindings read public properties.
		/// </summary>
		public AsyncCommand ConfigureTargetsCommand { get; private set; }

		private void executionStarting(object sender, EventArgs e)
		{
			var command = sender as AsyncCommand;
			// The command's Text is the action name, so an install shows as "Performing " followed
			// by that text and " ...".
			errorTextBlock.Text = string.Format("Performing {0} ...", command.Text);
			errorTextBlock.State = LastActionState.InProgress;
		}

		private void executionComplete(object sender, RunWorkerCompletedEventArgs e)
		{
			var command = sender as AsyncCommand;
			if (e.Error == null)
				handleSuccess(command.Text);
			else
				handleException(command.Text, e.Error);
			// Runs after both success and failure, so the button label matches whatever state the
			// service is actually in now.
			setInstalled();
		}

		private void handleSuccess(string actionName)
		{
			errorTextBlock.Text = string.Format("Service {0} successful.", actionName);
			errorTextBlock.State = LastActionState.Ready;
		}

		private void handleException(string actionName, Exception ex)
		{
			// The full exception goes to the log, while the user sees only its Message.
			_logger.LogException(LogLevel.Error, string.Format("Service failed to {0}.", actionName), ex);
			errorTextBlock.Text = ex.Message;
			errorTextBlock.State = LastActionState.Error;
		}

		private void setInstalled()
		{
			IsInstalled = Installer.IsInstalled();
			// When the service is already present, the same install command is offered as
			// "Reinstall".
			installServiceButton.Content = IsInstalled ? "Reinstall" : "Install";
		}
	}
}
