using System;

namespace WakeOnLanClient.Threading
{
    /// <summary>
    /// Result of one AsyncCommand run: Exception holds what OnExecute threw, and is null when it
    /// returned normally.
    /// </summary>
    public class AsyncCommandCompleteEventArgs : EventArgs
    {
        public AsyncCommandCompleteEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }

        public bool IsSuccess
        {
            get { return Exception == null; }
        }
    }
}
