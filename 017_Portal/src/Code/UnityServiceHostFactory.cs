using System;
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

        /// <summary>
        /// Must be called before WCF activates any service, or CreateServiceHost throws.
        /// </summary>
        public static void SetResolver([NotNull] IUnityContainer unityContainer)
        {
            _UnityContainer = unityContainer ?? throw new ArgumentNullException(nameof(unityContainer));
            // The configurator is resolved once here and reused for every host.
            _WebServicesConfigurator = _UnityContainer.Resolve<IisWebServiceManager>();
        }

        protected override ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            if (_UnityContainer == null)
            {
                throw new InvalidOperationException("The Unity container has not been initialized.");
            }

            IisHostedUnityServiceHost serviceHost = new IisHostedUnityServiceHost(serviceType, _UnityContainer, baseAddresses);
            // Authorization is configured on every new host before it is returned to WCF.
            _WebServicesConfigurator.ConfigureAuthorization(serviceHost);
            return serviceHost;
        }
    }
}
