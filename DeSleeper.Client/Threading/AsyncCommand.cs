using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace DeSleeper.Client.Threading
{
    /// <summary>
    /// A command whose work, OnExecute, runs on a BackgroundWorker. ExecutionStarting is raised on
    /// the calling (UI) thread before the work starts; ExecutionComplete comes back on that thread
    /// when it ends, with whatever OnExecute threw in e.Error.
    /// </summary>
    public abstract class AsyncCommand : ICommand
    {
        private readonly BackgroundWorker _worker = new BackgroundWorker();

        public event EventHandler ExecutionStarting;
        public event RunWorkerCompletedEventHandler ExecutionComplete;

        protected AsyncCommand()
        {
            _worker.DoWork += (sender, e) => OnExecute(e.Argument);
            _worker.RunWorkerCompleted += workerCompleted;
        }

        /// <summary>
        /// Name of the action, shown by the pages in their progress and result messages.
        /// </summary>
        public abstract string Text { get; }

        /// <summary>
        /// The work itself; it runs off the UI thread and must not touch controls.
        /// </summary>
        protected abstract void OnExecute(object parameter);

        /// <summary>
        /// A command cannot run again while its worker is still busy.
        /// </summary>
        public virtual bool CanExecute(object parameter)
        {
            return !_worker.IsBusy;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            // A DependencyObject may only be read on the thread that made it, unless it is
            // frozen: the worker gets a frozen copy of a Freezable parameter.
            Freezable freezable = parameter as Freezable;
            if(freezable != null)
            {
                parameter = freezable.GetCurrentValueAsFrozen();
            }

            if(ExecutionStarting != null)
            {
                ExecutionStarting(this, EventArgs.Empty);
            }

            _worker.RunWorkerAsync(parameter);
            CommandManager.InvalidateRequerySuggested();
        }

        private void workerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if(ExecutionComplete != null)
            {
                ExecutionComplete(this, e);
            }

            CommandManager.InvalidateRequerySuggested();
        }
    }
}
