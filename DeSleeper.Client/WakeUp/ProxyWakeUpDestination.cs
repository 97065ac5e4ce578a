/*
 * Wakes a machine through a remote wake-up web service reached over WCF. WakeUp first calls the
 * service with default credentials through tryCallService, which turns security failures into an
 * authentication-failed result. On that result it loops on a credentials dialog, retrying with the
 * entered credentials until the call succeeds or the user cancels. callService builds a fresh
 * client through CreateClient for each attempt, and the target computer makes the call on that
 * client.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using System.Windows;
using System.Windows.Forms;
using DeSleeper.Client.Properties;
using DeSleeper.Client.Security;
using DeSleeper.Client.WakeOnLanService;
using DeSleeper.Library;
using NLog;

namespace DeSleeper.Client.WakeUp
{
    public class ProxyWakeUpDestination : WakeUpDestination
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public static readonly DependencyProperty ProxyAddressProperty = DependencyProperty.Register("ProxyAddress", typeof(string), typeof(ProxyWakeUpDestination));

        /// <summary>
        /// This list is shared by every instance; _frozenMethods must stay declared after it,
        /// because static initializers run in text order and would otherwise see a null list.
        /// </summary>
        private static readonly List<WakeUpMethod> _methods = new List<WakeUpMethod>
                                                                  {
                                                                      new MacAddressWakeUpMethod(),
                                                                      new HostNameWakeUpMethod()
                                                                  };

        private static readonly List<WakeUpMethod> _frozenMethods = _methods.Select(method => (WakeUpMethod)method.GetCurrentValueAsFrozen()).ToList();

        protected override IEnumerable<WakeUpMethod> InnerMethods
        {
            get
            {
                // A frozen destination hands out frozen copies of the methods, so everything
                // reachable from it is frozen as well.
                return IsFrozen ? _frozenMethods : _methods;
            }
        }

        public ProxyWakeUpDestination()
        {
            // Each new instance gets a unique Id of the form Proxy/ followed by a GUID; a clone
            // also gets one here, but the copied Id then overwrites it.
            SetValue(IdProperty, String.Format("Proxy/{0}", Guid.NewGuid()));
        }

        /// <summary>
        /// Gets or sets the ProxyAddress
        /// </summary>
        public string ProxyAddress
        {
            get { return (string) GetValue(ProxyAddressProperty); }
            set { SetValue(ProxyAddressProperty, value); }
        }

        public override string Description
        {
            get
            {
                return String.Format(CultureInfo.CurrentUICulture, "Wake up a machine from a remote network via a proxy at {0}.", ProxyAddress);
            }
        }

        public static readonly DependencyProperty IdProperty = DependencyProperty.Register("Id", typeof(string), typeof(ProxyWakeUpDestination));

        public override string Id
        {
            get { return (string)GetValue(IdProperty); }
            set { SetValue(IdProperty, value); }
        }

        protected override System.Windows.Freezable CreateInstanceCore()
        {
            return new ProxyWakeUpDestination();
        }

        public WakeUpServiceClient CreateClient()
        {
            WakeUpServiceClient client = new WakeUpServiceClient();
            // The binding settings come from the application configuration entry named
            // SecuredDefault.
            client.Endpoint.Binding = new WSHttpBinding("SecuredDefault");

            Uri address;
            if(!Uri.TryCreate(ProxyAddress, UriKind.Absolute, out address) &&
               !Uri.TryCreate(String.Format("http://{0}:8731/DeSleeper/WakeUpService", ProxyAddress), UriKind.Absolute, out address))
            {
                throw new InvalidOperationException("Proxy Address is not a valid URI or host name.");
            }

            client.Endpoint.Address = new EndpointAddress(address);
            return client;
        }

        public override void WakeUp(TargetComputer targetComputer)
        {
            // The first attempt passes no credential, so the client keeps its default Windows
            // identity; if that attempt succeeds, no dialog appears.
            ServiceResult result = tryCallService(targetComputer, null);
            if(result.AuthenticationFailed)
            {
                // A Form that is never shown supplies the owner window handle for the dialog.
                using (Form container = new Form())
                {
                    using (CredentialsDialog credentialsDialog = CredentialsDialog.CreateDialog(ProxyAddress))
                    {
                        while(result.AuthenticationFailed)
                        {
                            container.TopLevel = true;
                            credentialsDialog.GetCredentials(container.Handle);

                            if(credentialsDialog.CredentialsState == CredentialState.Cancelled)
                            {
                                // Cancelling ends the loop with an access-denied error that
                                // carries the last failure as its inner exception.
                                throw new SecurityAccessDeniedException(Resources.ErrorServiceAuthenticationFailed, result.InnerException);
                            }

                            result = tryCallService(targetComputer, credentialsDialog.Credentials);
                        }

                        // This is reached only after a successful call with the entered
                        // credentials, so those credentials are confirmed as valid.
                        credentialsDialog.ConfirmCredentials();
                    }
                }
            }
        }

        /// <summary>
        /// Only these three security exception types become an authentication-failed result, after
        /// a warning is logged; any other error propagates to the caller of WakeUp.
        /// </summary>
        private ServiceResult tryCallService(TargetComputer targetComputer, NetworkCredential credential)
        {
            try
            {
                callService(targetComputer, credential);
                return ServiceResult.Success;
            }
            catch(SecurityNegotiationException securityNegotiationException)
            {
                _logger.LogException(LogLevel.Warn, Properties.Resources.WarningWakeUpServiceFailedAuthentication, securityNegotiationException);
                return ServiceResult.CreateAuthenticationFailure(securityNegotiationException);
            }
            catch(MessageSecurityException securityException)
            {
                _logger.LogException(LogLevel.Warn, Properties.Resources.WarningWakeUpServiceFailedAuthentication, securityException);
                return ServiceResult.CreateAuthenticationFailure(securityException);
            }
            catch(SecurityAccessDeniedException accessDeniedException)
            {
                _logger.LogException(LogLevel.Warn, Properties.Resources.WarningWakeUpServiceFailedAuthentication, accessDeniedException);
                return ServiceResult.CreateAuthenticationFailure(accessDeniedException);
            }
        }

        private void callService(TargetComputer targetComputer, NetworkCredential credential)
        {
            // A new client is made for each attempt, so credentials from a failed attempt are
            // never carried into the next one.
            WakeUpServiceClient clientProxy = CreateClient();
            if(credential != null)
            {
                clientProxy.ClientCredentials.Windows.ClientCredential = credential;
            }

            targetComputer.WakeUp(clientProxy);
        }
    }
}
