/*
 * Exposes the wake-up operations. Each one first checks the calling Windows user and only then
 * sends a magic packet, either by MAC address directly or by host name through the shared target
 * cache.
 */
using System;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Security;

using DeSleeper.Service.Model;

using NLog;

namespace DeSleeper.Service
{
    public class WakeUpService : IWakeUpService
    {
        #region IWakeUpService

        public void WakeUp(string macAddress)
        {
            checkSecurity();

            WakeOnLan.WakeOnLanHelper.WakeUp(macAddress);
        }

        public void WakeUpByHostName(string hostName)
        {
            checkSecurity();
            TargetCache.Instance.WakeUpRegisteredHost(hostName);
        }
        #endregion

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Rejects unauthenticated, anonymous and guest callers. It then requires membership in
        /// Domain Users of the service account's domain, or in BUILTIN\Users when the service
        /// account's SID has no account domain. A failed check throws before any packet is sent.
        /// </summary>
        private static void checkSecurity()
        {
            // Verify caller has access to wake up any machine.
            var securityContext = OperationContext.Current.ServiceSecurityContext;
            var identity = securityContext.WindowsIdentity;
            if (!identity.IsAuthenticated || identity.IsAnonymous || identity.IsGuest)
            {
                throw new SecurityAccessDeniedException("Anonymous access is not supported.");
            }

            var principal = new WindowsPrincipal(identity);
            var serviceIdentity = WindowsIdentity.GetCurrent();

            _logger.Info("Current User {0}", serviceIdentity);
            if (serviceIdentity == null)
            {
                throw new InvalidOperationException("Service has not been configured properly.");
            }

            _logger.Info("Current User SID {0}", serviceIdentity.User);
            var domain = serviceIdentity.User.AccountDomainSid;

            _logger.Info("Current Domain SID {0}", domain);

            // A null domain SID selects the local built-in group, so the check still works when
            // the service account has no account domain.
            var group = domain == null ? new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null) : new SecurityIdentifier(WellKnownSidType.AccountDomainUsersSid, domain);

            if (!principal.IsInRole(group))
            {
                throw new SecurityAccessDeniedException("User is not a member of the domain user group.");
            }
        }
    }
}
