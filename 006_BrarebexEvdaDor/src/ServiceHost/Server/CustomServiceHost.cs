/*
 * Wraps a WCF UnityServiceHost for a service class and its contract interface and builds it in one
 * of two ways. The first is a single named-pipe endpoint on the local machine. The second is two
 * HTTP endpoints on a given port, one authenticating clients by Windows credentials and one by
 * certificate. Each constructor stores the authorization callback and the container and then
 * builds the host at once. The host starts listening only when Open is called. Both builders route
 * every call's authorization through the same callback and a claims policy. Dispose closes the
 * host and clears it.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Policy;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;

using Unity;

using JetBrains.Annotations;
using Brarebex.ServiceModel.Server;

namespace Brarebex.EvdaDor.ServiceHost.Server
{
    /// <summary>
    /// Provides a service host for <typeparamref name="TService"/>.
    /// </summary>
    public sealed class CustomServiceHost<TService, TInterface> : ICustomServiceHost where TService : class, TInterface
    {
        /// <summary>
        /// Decides for each call whether a caller with the given credential type and identity may
        /// proceed; both constructors require it to be non-null.
        /// </summary>
        private readonly Func<MessageCredentialType, IIdentity, bool> _AuthorizationCallback;
        /// <summary>
        /// Handed to every UnityServiceHost created here; neither constructor checks it for null.
        /// </summary>
        private readonly IUnityContainer _UnityContainer;

        /// <summary>
        ///     Hosts an instance on a named pipe.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="serviceInstance">The service instance.</param>
        /// <param name="authorizationCallback">The authorization callback.</param>
        /// <param name="unityContainer">The unity container.</param>
        public CustomServiceHost(string serviceName, TService serviceInstance, Func<MessageCredentialType, IIdentity, bool> authorizationCallback, IUnityContainer unityContainer)
        {
            // The null check runs before any host is built, so a missing callback fails without
            // creating a host.
            _AuthorizationCallback = authorizationCallback ?? throw new ArgumentNullException(nameof(authorizationCallback));
            _UnityContainer = unityContainer;

            // With a null serviceInstance the host creates service objects from TService;
            // otherwise the given instance is hosted.
            CreateSharedMemoryChannel(serviceName, serviceInstance);
        }

        /// <summary>
        ///     Hosts an instance on a TCP port.
        /// </summary>
        /// <param name="serviceName">Name of the service.</param>
        /// <param name="instance">The instance.</param>
        /// <param name="port">The port.</param>
        /// <param name="serverCertificateThumbPrint">The security certificate.</param>
        /// <param name="authorizationCallback">The authorization callback.</param>
        /// <param name="unityContainer">The unity container.</param>
        public CustomServiceHost(string serviceName, TService instance, int port, string serverCertificateThumbPrint, Func<MessageCredentialType, IIdentity, bool> authorizationCallback, IUnityContainer unityContainer)
        {
            _AuthorizationCallback = authorizationCallback ?? throw new ArgumentNullException(nameof(authorizationCallback));
            _UnityContainer = unityContainer;

            CreateHttpChannel(instance, port, serverCertificateThumbPrint, serviceName);
        }

        /// <summary>
        ///     Stops the service host.
        /// </summary>
        public void Dispose()
        {
            // The guard and the clearing make a second Dispose do nothing.
            if (_ServiceHost != null)
            {
                _ServiceHost.Close();
                _ServiceHost = null;
            }
        }

        public void Open()
        {
            // Throws NullReferenceException once Dispose has run, because the host reference has
            // been cleared.
            _ServiceHost.Open();
        }

        private UnityServiceHost _ServiceHost;

        private void CreateHttpChannel(TService serviceInstance, int serviceHostIpPort, string serverCertificateThumbprint, string serviceName)
        {
            // Only valid TCP ports pass: 0, negative values and anything above 65535 are rejected
            // before any host is created.
            if (serviceHostIpPort < 1 || serviceHostIpPort > 65535)
            {
                throw new ArgumentOutOfRangeException(nameof(serviceHostIpPort), "'serviceHostIpPort' has to have a valid IP port.");
            }

            string baseAddress = $"http://localhost:{serviceHostIpPort}/EvdaDor/";

            // The thumbprint is checked only after the port, so an invalid port is reported first
            // even when the thumbprint is missing too.
            if (string.IsNullOrEmpty(serverCertificateThumbprint))
            {
                throw new ArgumentNullException(nameof(serverCertificateThumbprint));
            }

            // Create a service host
            serviceName = CreateServiceHost(serviceName, serviceInstance, baseAddress);

            // Add a endpoint for a service port and hit it with the connected service
            // host
            // The endpoint uses a HTTP binding with client authentication via Windows.
            ServiceEndpoint endpointWindows = _ServiceHost.AddServiceEndpoint(typeof(TInterface), CommonBindings.HttpWindowsBinding, string.Empty);
            // The name joins the service class name and the credential type, for example
            // "MyService.Windows", which keeps the two HTTP endpoints apart.
            endpointWindows.Name = $"{typeof(TService).Name}.{MessageCredentialType.Windows}";
            endpointWindows.Address = new EndpointAddress(new Uri(string.Format("{0}{1}/{2}", baseAddress, serviceName, MessageCredentialType.Windows)));
            CommonBindings.ConfigureSerializationBehavior(endpointWindows);

            // Searches the local machine's personal store, the same store SetCertificate searches
            // at the end.
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);

            // If no certificate matches the thumbprint, indexing the empty result throws here and
            // the second endpoint is never added.
            X509Certificate2 serverCertificate = store.Certificates.Find(X509FindType.FindByThumbprint, serverCertificateThumbprint, false)[0];

            // Add a endpoint to the HTTP channel using the same HTTP binding but
            // client authentication via certificate.
            ServiceEndpoint endpointCertificate = _ServiceHost.AddServiceEndpoint(typeof(TInterface),
                                                                                  new CustomBinding(
                                                                                      CommonBindings.ConfigureBindingForGzip(CommonBindings.HttpCertificateBinding)),
                                                                                  string.Empty);

            endpointCertificate.Name = $"{typeof(TService).Name}.{MessageCredentialType.Certificate}";
            endpointCertificate.Address = new EndpointAddress(
                string.Format("{0}{1}/{2}", baseAddress, serviceName, MessageCredentialType.Certificate));

            CommonBindings.ConfigureSerializationBehavior(endpointCertificate);

            // Allow everyone access to the service. Authorization is done via a custom
            // method.
            _ServiceHost.Authorization.ServiceAuthorizationManager = new CallbackAuthorizationManager(_AuthorizationCallback);
            // Custom mode makes WCF take the caller's principal from the authorization policies,
            // which here means the ClaimsAuthorizationPolicy set on the next line.
            _ServiceHost.Authorization.PrincipalPermissionMode = PrincipalPermissionMode.Custom;
            _ServiceHost.Authorization.ExternalAuthorizationPolicies = new IAuthorizationPolicy[] {new ClaimsAuthorizationPolicy()}.ToList().AsReadOnly();

            // Don't validate certificates in client authentication mode certificate.
            _ServiceHost.Credentials.ClientCertificate.Authentication.CertificateValidationMode = System.ServiceModel.Security.X509CertificateValidationMode.None;

            // Clients are shown the certificate with the given thumbprint from the local machine's
            // personal store.
            _ServiceHost.Credentials.ServiceCertificate.SetCertificate(StoreLocation.LocalMachine, StoreName.My, X509FindType.FindByThumbprint, serverCertificateThumbprint);
        }

        /// <summary>
        /// Used only by the HTTP path. It returns the resolved name so that the caller builds
        /// endpoint addresses from the same name the host's base address uses.
        /// </summary>
        private string CreateServiceHost(string serviceName, TService serviceInstance, string baseAddress)
        {
            // For example, a TInterface named "IMailService" gives the service name "MailService".
            if (serviceName.IsNullOrEmpty())
            {
                // Name the service after the interface name without the leading I.
                serviceName = typeof(TInterface).Name.Substring(1);
            }

            // A null instance makes the host create service objects from TService's type;
            // otherwise the given object is hosted as a singleton.
            _ServiceHost = serviceInstance == null ?
                new UnityServiceHost(typeof(TService), _UnityContainer, new Uri(baseAddress + serviceName + "/")) :
                new UnityServiceHost(serviceInstance, _UnityContainer, new Uri(baseAddress + serviceName + "/"));

            return serviceName;
        }

        private void CreateSharedMemoryChannel(string serviceName, TService serviceInstance)
        {
            if (serviceName.IsNullOrEmpty())
            {
                // Name the service after the interface name without the leading I.
                serviceName = typeof(TInterface).Name.Substring(1);
            }

            if (serviceInstance == null)
            {
                _ServiceHost = new UnityServiceHost(typeof(TService), _UnityContainer, new Uri("net.pipe://localhost/EvdaDor/" + serviceName + "/"));
            }
            else
            {
                _ServiceHost = new UnityServiceHost(serviceInstance, _UnityContainer, new Uri("net.pipe://localhost/EvdaDor/" + serviceName + "/"));
            }

            // Add a endpoint for the named pipe and hit it with the connected service host.
            ServiceEndpoint endpointNamedPipe = _ServiceHost.AddServiceEndpoint(typeof(TInterface), CommonBindings.NamedPipeBinding, string.Empty);
            // The single pipe endpoint is named after the service class alone, with no credential
            // suffix.
            endpointNamedPipe.Name = typeof(TService).Name;
            CommonBindings.ConfigureSerializationBehavior(endpointNamedPipe);

            // Allow everyone access to the service. Authorization is done via a custom
            // method.
            _ServiceHost.Authorization.ServiceAuthorizationManager = new CallbackAuthorizationManager(_AuthorizationCallback);
            _ServiceHost.Authorization.PrincipalPermissionMode = PrincipalPermissionMode.Custom;
            _ServiceHost.Authorization.ExternalAuthorizationPolicies = new IAuthorizationPolicy[] {new ClaimsAuthorizationPolicy()}.ToList().AsReadOnly();

            // Include exception details in faults sent to clients.
            ServiceDebugBehavior debug = _ServiceHost.Description.Behaviors.Find<ServiceDebugBehavior>();

            // An existing debug behaviour is reused, because the behaviour collection holds one
            // entry per type and adding a second of the same type would throw.
            if (debug == null)
            {
                debug = new ServiceDebugBehavior();
                _ServiceHost.Description.Behaviors.Add(debug);
            }

            debug.IncludeExceptionDetailInFaults = true;
        }
    }
}
