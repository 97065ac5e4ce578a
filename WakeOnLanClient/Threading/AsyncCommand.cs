using System;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;

namespace WakeOnLanClient.Threading
{
    /// <summary>
    /// A command whose work runs on a thread pool thread. Execute is called on the UI thread, so
    /// ExecutionStarting is raised there directly; ExecutionComplete is sent back to that thread's
    /// dispatcher, so its handlers may update controls.
    /// </summary>
    public abstract class AsyncCommand : ICommand
    {
        /// <summary>
        /// Name of the action, shown by the pages in their progress and result messages.
        /// </summary>
        public abstract string Text { get; }

        /// <summary>
        /// The work itself. It runs on a pool thread and must not touch controls; whatever it
        /// throws is passed to ExecutionComplete.
        /// </summary>
        protected abstract void OnExecute(object parameter);

        public event EventHandler ExecutionStarting;

        public event EventHandler<AsyncCommandCompleteEventArgs> ExecutionComplete;

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            var dispatcher = Dispatcher.CurrentDispatcher;

            var starting = ExecutionStarting;
            if (starting != null)
            {
                starting(this, EventArgs.Empty);
            }

            ThreadPool.QueueUserWorkItem(obj =>
                {
                    Exception error = null;

                    // Every exception is caught here, since an unhandled one on a pool thread
                    // ends the process.
                    try
                    {
                        OnExecute(parameter);
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }

                    dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            var complete = ExecutionComplete;
                            if (complete != null)
                            {
                                complete(this, new AsyncCommandCompleteEventArgs(error));
                            }
                        }));
                });
        }
    }
}
