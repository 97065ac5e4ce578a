using System;

namespace DeSleeper.Client.WakeUp
{
    /// <summary>
    /// The outcome of one call to the wake up service: success, or an authentication failure with
    /// the exception that told of it.
    /// </summary>
    public class ServiceResult
    {
        public static readonly ServiceResult Success = new ServiceResult();

        public bool AuthenticationFailed { get; private set; }

        public Exception InnerException { get; private set; }

        public static ServiceResult CreateAuthenticationFailure(Exception innerException)
        {
            return new ServiceResult { AuthenticationFailed = true, InnerException = innerException };
        }
    }
}
