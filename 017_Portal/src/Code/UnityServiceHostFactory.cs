/*
 * Creates IIS-hosted WCF service hosts whose services are built from a Unity container held in
 * static state. SetResolver must run before any host is requested, since both fields stay null
 * until then. Every host gets its authorization configured by the resolved IisWebServiceManager.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using JetBrains.Annotations;
using Unity;

using Brarebex.EvdaDor.WebServices;

namespace Portal.Code
{
    [UsedImplicitly]
    public sealed class UnityServiceHostFactory : ServiceHostFactory
    {
        private static IUnityContainer _UnityContainer;
        private static WebServicesConfigurator _WebServicesConfigurator;

        public static void SetResolver([NotNull] IUnityContainer unityContainer)
        {
            _UnityContainer = unityContainer ?? throw new ArgumentNullException(nameof(unityContainer));
            _WebServicesConfigurator = _UnityContainer.Resolve<IisWebServiceManager>();
        }

        /// <summary>
        /// Finds the service type named in the .svc file among the loaded assemblies itself:
        /// Mono's base implementation of this overload throws NotImplementedException.
        /// </summary>
        public override ServiceHostBase CreateServiceHost(string constructorString, Uri[] baseAddresses)
        {
            // Searches every loaded assembly in the order the app domain returns them and takes
            // the first type with that full name; no match throws.
            Type serviceType = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(constructorString, false)).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException($"The service type {constructorString} was not found.");
            return CreateServiceHost(serviceType, baseAddresses);
        }

        protected override ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            // Guards the static state; only the container is checked, since SetResolver sets both
            // fields together.
            if (_UnityContainer == null)
            {
                throw new InvalidOperationException("The Unity container has not been initialized.");
            }

            IisHostedUnityServiceHost serviceHost = new IisHostedUnityServiceHost(serviceType, _UnityContainer, baseAddresses);
            _WebServicesConfigurator.ConfigureAuthorization(serviceHost);
            return serviceHost;
        }
    }
}
