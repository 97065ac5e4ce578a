/*
 * Adds WCF service, binding, behavior and client endpoint entries to an application configuration
 * so the wake-up and register services can be hosted. Each public Setup method asks private
 * helpers for a binding and the shared service behavior. Each helper returns an existing entry of
 * that name or creates and adds one, and the Setup method then builds or fetches the service
 * element and rewrites its base address. All access goes through ServiceModelGroup, which opens
 * the executable's configuration on first use when none was passed in. Changes stay in memory
 * until Save is called.
 */
using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.PeerResolvers;

namespace DeSleeper.Service
{
    public class ConfigurationBuilder
    {
        /// <summary>
        /// Configuration being edited: either supplied by the caller or opened lazily by
        /// ServiceModelGroup. Save writes it back.
        /// </summary>
        private Configuration _configuration;

        /// <summary>
        /// Gets the name of the peer binding.
        /// </summary>
        internal const string _peerDefaultBindingName = "PeerDefault";

        /// <summary>
        /// Gets the name of the peer client endpoint.
        /// </summary>
        internal const string _peerClientEndpointName = "PeerProxyRegister";

        /// <summary>
        /// Gets the name of the direct binding.
        /// </summary>
        internal const string _securedDefaultBindingName = "SecuredDefault";

        /// <summary>
        /// Gets the name of the default wake up service.
        /// </summary>
        internal const string _wakeUpServiceName = "DeSleeper.Service.WakeUpService";

        /// <summary>
        /// Gets the name of the default register service.
        /// </summary>
        internal const string _registerServiceName = "DeSleeper.Service.ProxyRegister";

        /// <summary>
        /// Name of the service behavior shared by both services; _setupDefaultBehaviorElement
        /// creates it once and later calls reuse it.
        /// </summary>
        internal const string _defaultBehaviorName = "WakeOnLanService.DefaultBehavior";

        /// <summary>
        /// Base address used by SetupPeerService when it is given null; RegisterService is resolved
        /// against it.
        /// </summary>
        internal const string _defaultMeshAddress = "net.p2p://WakeOnLanProxyMesh";

        internal static Uri _defaultWakeUpAddress = new Uri("http://localhost/");

        /// <summary>
        /// Cached system.serviceModel section group; null until ServiceModelGroup is first read.
        /// </summary>
        private ServiceModelSectionGroup _serviceModelGroup;

        public ConfigurationBuilder()
        {
        }

        /// <summary>
        /// Edits the given configuration instead of the executable's own, and Save writes back to
        /// it.
        /// </summary>
        public ConfigurationBuilder(Configuration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Opens the executable's configuration if none was supplied, then caches the
        /// system.serviceModel group, so every helper edits the same in-memory objects. The as cast
        /// yields null if that group is not a ServiceModelSectionGroup.
        /// </summary>
        protected ServiceModelSectionGroup ServiceModelGroup
        {
            get
            {
                if (_configuration == null)
                {
                    _configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                }

                if (_serviceModelGroup == null)
                {
                    _serviceModelGroup = _configuration.SectionGroups["system.serviceModel"] as ServiceModelSectionGroup;
                }

                return _serviceModelGroup;
            }
        }

        public static string PeerClientEndpointName
        {
            get { return _peerClientEndpointName; }
        }

        /// <summary>
        /// Ensures the secured wsHttp binding, the shared behavior and the wake-up service entry
        /// exist, then points the service's base address at address plus WakeUpService. Running it
        /// again adds no duplicate entries; only the base address is replaced.
        /// </summary>
        public void SetupWakeUpService(Uri address)
        {
            var binding = _setupDirectBinding();
            var behaviorElement = _setupDefaultBehaviorElement();
            var serviceElement = _setupWakeUpServiceElement(behaviorElement, binding);

            Uri wakeUpUri;
            if (Uri.TryCreate(address ?? _defaultWakeUpAddress, "WakeUpService", out wakeUpUri))
            {
                // Clearing first leaves exactly one base address, so repeated setup does not pile
                // up entries.
                serviceElement.Host.BaseAddresses.Clear();
                serviceElement.Host.BaseAddresses.Add(new BaseAddressElement { BaseAddress = wakeUpUri.ToString() });
            }
        }

        /// <summary>
        /// Returns the wsHttp binding named SecuredDefault, adding one with default settings only
        /// when no binding of that name exists; an existing one is returned unchanged.
        /// </summary>
        private WSHttpBindingElement _setupDirectBinding()
        {
            if (!ServiceModelGroup.Bindings.WSHttpBinding.Bindings.ContainsKey(_securedDefaultBindingName))
            {
                var element = new WSHttpBindingElement(_securedDefaultBindingName);
                    
                ServiceModelGroup.Bindings.WSHttpBinding.Bindings.Add(element);
                return element;
            }

            return ServiceModelGroup.Bindings.WSHttpBinding.Bindings[_securedDefaultBindingName];
        }

        /// <summary>
        /// Creates the wake-up service entry with two endpoints: the main contract at the base
        /// address itself and a metadata exchange endpoint at mex under it. If the service is
        /// already configured, the existing entry is returned as is, and the passed behavior and
        /// binding are not applied to it.
        /// </summary>
        private ServiceElement _setupWakeUpServiceElement(ServiceBehaviorElement behaviorElement, IBindingConfigurationElement bindingElement)
        {
            if (!IsWakeUpServiceConfigured())
            {
                var wakeUpService = new ServiceElement
                {
                    Name = _wakeUpServiceName,
                    BehaviorConfiguration = behaviorElement.Name,
                    Endpoints =
                    {
                        new ServiceEndpointElement
                            {
                                // An empty relative address puts the endpoint directly at the base
                                // address that SetupWakeUpService sets.
                                Address = new Uri("", UriKind.Relative),
                                Contract = typeof (IWakeUpService).FullName,
                                Name = "WakeUpService",
                                BindingConfiguration = bindingElement.Name,
                                Binding = "wsHttpBinding"
                            },
                        new ServiceEndpointElement
                            {
                                Address = new Uri("mex", UriKind.Relative),
                                Contract = "IMetadataExchange",
                                Binding = "mexHttpBinding"
                            }
                    }
                };

                ServiceModelGroup.Services.Services.Add(wakeUpService);

                return wakeUpService;
            }

            return ServiceModelGroup.Services.Services[_wakeUpServiceName];
        }

        public bool IsWakeUpServiceConfigured()
        {
            return ServiceModelGroup.Services.Services.ContainsKey(_wakeUpServiceName);
        }

        /// <summary>
        /// Follows the same flow as SetupWakeUpService for the peer register service. It also adds
        /// a client endpoint at the same resolved address so this process can call the mesh it
        /// hosts.
        /// </summary>
        public void SetupPeerService(Uri address)
        {
            var binding = _setupPeerBinding();
            var behaviorElement = _setupDefaultBehaviorElement();
            var serviceElement = _setupRegisterServiceElement(behaviorElement, binding);

            Uri registerUri;
            if (Uri.TryCreate(address ?? new Uri(_defaultMeshAddress), "RegisterService", out registerUri))
            {
                serviceElement.Host.BaseAddresses.Clear();
                serviceElement.Host.BaseAddresses.Add(new BaseAddressElement { BaseAddress = registerUri.ToString() });

                // Reached only when the address resolves, so no client endpoint is added if
                // resolution fails.
                _setupPeerClientElement(new EndpointAddress(registerUri), binding);
            }
        }

        /// <summary>
        /// Returns the netPeerTcp binding named PeerDefault, creating it only when missing. A new
        /// one resolves peers automatically with service referral and requires a password for the
        /// peer transport.
        /// </summary>
        private NetPeerTcpBindingElement _setupPeerBinding()
        {
            if (!ServiceModelGroup.Bindings.NetPeerTcpBinding.Bindings.ContainsKey(_peerDefaultBindingName))
            {
                var element = new NetPeerTcpBindingElement(_peerDefaultBindingName)
                {
                    Resolver =
                    {
                        Mode = PeerResolverMode.Auto,
                        ReferralPolicy = PeerReferralPolicy.Service
                    },
                    Security =
                    {
                        Transport =
                        {
                            CredentialType = PeerTransportCredentialType.Password
                        }
                    }
                };

                ServiceModelGroup.Bindings.NetPeerTcpBinding.Bindings.Add(element);

                return element;
            }

            return ServiceModelGroup.Bindings.NetPeerTcpBinding.Bindings[_peerDefaultBindingName];
        }

        /// <summary>
        /// Applies the same get-or-create rule as _setupWakeUpServiceElement, with one endpoint for
        /// the register contract on the peer binding and no metadata endpoint.
        /// </summary>
        private ServiceElement _setupRegisterServiceElement(ServiceBehaviorElement behaviorElement,IBindingConfigurationElement bindingElement)
        {
            if (!IsRegisterServiceConfigured())
            {
                var registerService = new ServiceElement
                {
                    Name = _registerServiceName,
                    BehaviorConfiguration = behaviorElement.Name,
                    Endpoints =
                    {
                        new ServiceEndpointElement
                        {
                            Address = new Uri("", UriKind.Relative),
                            Contract = typeof(IProxyRegister).FullName,
                            Name = "ProxyRegister",
                            BindingConfiguration = bindingElement.Name,
                            Binding = "netPeerTcpBinding"
                        }
                    }
                };

                ServiceModelGroup.Services.Services.Add(registerService);

                return registerService;
            }

            return ServiceModelGroup.Services.Services[_registerServiceName];
        }

        /// <summary>
        /// Builds the desired client endpoint and reuses a matching entry found by IndexOf, adding
        /// it only when none is found. Repeated calls with the same address and binding therefore
        /// add no second copy.
        /// </summary>
        private ChannelEndpointElement _setupPeerClientElement(EndpointAddress address, IBindingConfigurationElement bindingElement)
        {
            var element = new ChannelEndpointElement
            {
                Address = address.Uri,
                Contract = typeof(IProxyRegister).FullName,
                Name = _peerClientEndpointName,
                Binding = "netPeerTcpBinding",
                BindingConfiguration = bindingElement.Name
            };

            var index = ServiceModelGroup.Client.Endpoints.IndexOf(element);
            if (index != -1)
            {
                return ServiceModelGroup.Client.Endpoints[index];
            }

            ServiceModelGroup.Client.Endpoints.Add(element);

            return element;
        }

        public bool IsRegisterServiceConfigured()
        {
            return ServiceModelGroup.Services.Services.ContainsKey(_registerServiceName);
        }

        /// <summary>
        /// Returns the shared behavior, creating it only when missing. A new one publishes metadata
        /// over HTTP GET, keeps exception details out of faults and refuses anonymous Windows
        /// logons.
        /// </summary>
        private ServiceBehaviorElement _setupDefaultBehaviorElement()
        {
            if (!ServiceModelGroup.Behaviors.ServiceBehaviors.ContainsKey(_defaultBehaviorName))
            {
                var element = new ServiceBehaviorElement(_defaultBehaviorName)
                {
                    new ServiceMetadataPublishingElement { HttpGetEnabled = true },
                    new ServiceDebugElement { IncludeExceptionDetailInFaults = false },
                    new ServiceCredentialsElement { WindowsAuthentication = { AllowAnonymousLogons = false } }
                };

                ServiceModelGroup.Behaviors.ServiceBehaviors.Add(element);

                return element;
            }

            return ServiceModelGroup.Behaviors.ServiceBehaviors[_defaultBehaviorName];
        }

        /// <summary>
        /// Writes only changed settings back. It relies on _configuration having been set, either
        /// by the constructor or by an earlier use of ServiceModelGroup.
        /// </summary>
        public void Save()
        {
            _configuration.Save(ConfigurationSaveMode.Minimal);
        }
    }
}
