/*
 * Wakes the computer chosen in the targetComputer list, using the method chosen in the
 * wakeUpMethod list, and reports progress and errors in errorTextBlock. When the target selection
 * changes, the chosen TargetComputer is pushed into every WakeUpMethod in the list, and that
 * target's own WakeUpMethod is then selected. The create handlers add a new entry to the shared
 * static All collection, refresh the matching list so the entry appears, and select it.
 */
#region

using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DeSleeper.Client.Commands;
using DeSleeper.Client.Properties;
using DeSleeper.Client.Threading;
using DeSleeper.Client.WakeUp;
using DeSleeper.Library;
using NLog;

#endregion

namespace DeSleeper.Client
{
	public partial class WakeUpPage : Page
	{
		private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

		public WakeUpPage()
		{
			// Set before InitializeComponent, so that the wake up button's bindings find it.
			WakeUpCommand = new WakeUpCommand();
			WakeUpCommand.ExecutionStarting += executionStarting;
			WakeUpCommand.ExecutionComplete += executionComplete;

			InitializeComponent();
		}

		public WakeUpCommand WakeUpCommand { get; private set; }

		private void executionStarting(object sender, EventArgs e)
		{
			var command = sender as AsyncCommand;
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
		}

		private void handleSuccess(string actionName)
		{
			errorTextBlock.Text = string.Format("{0} successful.", actionName);
			errorTextBlock.State = LastActionState.Ready;
		}

		private void handleException(string actionName, Exception ex)
		{
			_logger.LogException(LogLevel.Error, string.Format("{0}  failed.", actionName), ex);
			errorTextBlock.Text = ex.Message;
			errorTextBlock.State = LastActionState.Error;
		}

		private void targetChanged(object sender, SelectionChangedEventArgs e)
		{
			var target = targetComputer.SelectedItem as TargetComputer;
			// Guards the case where selection events fire before the wakeUpMethod field has been
			// assigned, for example while InitializeComponent is still running.
			if (wakeUpMethod != null)
			{
				// Every listed method gets the target, not just the selected one, so switching
				// methods later needs no extra step.
				foreach (var method in wakeUpMethod.Items.OfType<WakeUpMethod>())
				{
					method.Target = target;
				}
				// When nothing is selected, target is null: the methods receive null and the
				// method selection is left unchanged.
				if (target != null)
				{
					wakeUpMethod.SelectedItem = target.WakeUpMethod;
				}
			}
		}

		private void destinationChanged(object sender, SelectionChangedEventArgs e)
		{
			var target = targetComputer.SelectedItem as TargetComputer;
			// Re-pushes the currently selected target into every method, without changing which
			// method is selected.
			if (wakeUpMethod != null)
			{
				foreach (var method in wakeUpMethod.Items.OfType<WakeUpMethod>())
				{
					method.Target = target;
				}
			}
		}

		private void createNewTarget(object sender, RoutedEventArgs e)
		{
			var target = new TargetComputer { Description = ".. Enter computer description here .." };
			// Adding to TargetComputer.All does not update the list by itself; Items.Refresh is
			// needed before the new item can be selected.
			TargetComputer.All.Add(target);
			targetComputer.Items.Refresh();
			targetComputer.SelectedItem = target;
		}

		private void createNewDestination(object sender, RoutedEventArgs e)
		{
			// The new entry is created as a ProxyWakeUpDestination and added to the shared
			// WakeUpDestination.All list.
			var destination = new ProxyWakeUpDestination();
			WakeUpDestination.All.Add(destination);
			wakeUpDestination.Items.Refresh();
			wakeUpDestination.SelectedItem = destination;
		}
	}
}
