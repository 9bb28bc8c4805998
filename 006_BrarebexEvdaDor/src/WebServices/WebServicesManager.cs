/*
 * Base class for a process that hosts its WCF services. Each service is opened as an HTTP host on
 * the configured port with the server certificate thumbprint and also as a shared-memory host.
 * Both kinds of host are authorized through AuthorizeCaller and given the Unity container.
 * Initialize must run first: it prepares the callback authorization manager and adds the
 * certificate and version controllers. Start opens every host collected so far, hosts added later
 * open at once, and ShutDown, also called by Dispose, disposes and forgets all hosts.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Brarebex.Configuration;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.ServiceHost.Server;
using Brarebex.ServiceModel.Server;
using Unity;

namespace Brarebex.EvdaDor.WebServices
{
    public abstract class WebServicesManager : WebServicesConfigurator, IWebServicesManager, IDisposable
    {
        /// <summary>
        /// Every host added through AddWebService, kept so that Start and ShutDown can open and
        /// dispose them.
        /// </summary>
        private readonly List<ICustomServiceHost> _Hosts = new List<ICustomServiceHost>();

        private readonly IUnityContainer _UnityContainer;

        /// <summary>
        /// Set by Start; it decides whether AddWebService opens a new host immediately.
        /// </summary>
        private bool _IsStarted;

        /// <summary>
        /// The base constructor is called with certificate validation on, so construction throws
        /// when the configured server certificate is missing.
        /// </summary>
        protected WebServicesManager(
            [NotNull] IConfigurationManager configurationManager,
            [CanBeNull] IDiagnosticsService diagnosticsService,
            [NotNull] IUnityContainer unityContainer)
            : base(configurationManager, diagnosticsService, true)
        {
            if (configurationManager == null)
            {
                throw new ArgumentNullException(nameof(configurationManager));
            }

            _UnityContainer = unityContainer ?? throw new ArgumentNullException(nameof(unityContainer));
        }

        /// <summary>
        /// Prefix for service-specific host names, followed by the interface name without its first
        /// character.
        /// </summary>
        protected abstract string WebServiceId { get; }

        public virtual void Initialize()
        {
            CallbackAuthorizationManager.Initialize(Trace);

            StartCertificateAccessController();
        }

        public void Start()
        {
            foreach (var webService in _Hosts)
            {
                webService.Open();
            }

            _IsStarted = true;
        }

        private void StartCertificateAccessController()
        {
            Trace.Verbose("Starting certificate management controller");
            // For example, ICertificateManager gives WebServiceId followed by CertificateManager.
            // This controller is hosted over HTTP only.
            StartHttpServiceHost<CertificateManager, ICertificateManager>(
                WebServiceId + typeof(ICertificateManager).Name.Substring(1));
            // The version controller gets a service-specific name on both the HTTP and the
            // shared-memory host.
            StartServiceHost<VersionController, IVersionController>(true);
        }

        public void StartServiceHost<TService, TInterface>(TService instance)
            where TService : class, TInterface
        {
            Trace.Verbose("Starting service of type {0}", typeof(TInterface).FullName);

            // Both hosts receive the same instance and a null name.
            StartHttpServiceHost<TService, TInterface>(instance, null);
            StartSharedMemoryServiceHost<TService, TInterface>(instance, null);
        }

        public virtual void StartServiceHost<TService, TInterface>(bool isServiceSpecific = false)
            where TService : class, TInterface
        {
            Trace.Verbose("Starting service of type {0}", typeof(TInterface).FullName);

            // Without isServiceSpecific, both hosts are created with a null name.
            var httpServiceName = isServiceSpecific ? WebServiceId + typeof(TInterface).Name.Substring(1) : null;

            StartHttpServiceHost<TService, TInterface>(httpServiceName);
            StartSharedMemoryServiceHost<TService, TInterface>(httpServiceName);
        }

        public int WebServicePort => Configuration.Port;

        public virtual void ShutDown()
        {
            foreach (var webService in _Hosts)
            {
                webService.Dispose();
            }

            // Clearing after disposal keeps a later Start from opening hosts that are already
            // disposed.
            _Hosts.Clear();
        }

        public void RegisterKnownTypes(IEnumerable<Type> types)
        {
            KnownTypesManager.RegisterKnownTypes(types);
        }

        private void StartHttpServiceHost<TService, TInterface>(string serviceName)
            where TService : class, TInterface
        {
            // default(TService) is null for a class type, so no instance is handed to the host.
            StartHttpServiceHost<TService, TInterface>(default(TService), serviceName);
        }

        private void StartHttpServiceHost<TService, TInterface>(
            TService serviceInstance,
            string serviceName)
            where TService : class, TInterface
        {
            // Only the HTTP host receives the port and the certificate thumbprint; the
            // shared-memory host below does not.
            var serviceHost = new CustomServiceHost<TService, TInterface>(serviceName, serviceInstance,
                Configuration.Port, Configuration.ServerCertificateThumbprint, AuthorizeCaller, _UnityContainer);
            AddWebService(serviceHost);
        }

        protected void StartSharedMemoryServiceHost<TService, TInterface>(string serviceName = "")
            where TService : class, TInterface
        {
            StartSharedMemoryServiceHost<TService, TInterface>(default(TService), serviceName);
        }

        protected void StartSharedMemoryServiceHost<TService, TInterface>(TService serviceInstance, string serviceName)
            where TService : class, TInterface
        {
            var clientSpecificServiceHost =
                new CustomServiceHost<TService, TInterface>(serviceName, serviceInstance, AuthorizeCaller, _UnityContainer);
            AddWebService(clientSpecificServiceHost);
        }

        protected void AddWebService(ICustomServiceHost serviceHost)
        {
            _Hosts.Add(serviceHost);

            // Hosts added before Start stay closed until Start opens them.
            if (_IsStarted)
            {
                serviceHost.Open();
            }
        }

        public void Dispose()
        {
            ShutDown();
        }
    }
}
