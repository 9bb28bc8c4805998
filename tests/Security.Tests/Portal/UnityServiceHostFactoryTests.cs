using System;
using System.ServiceModel;
using Brarebex.Configuration;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.WebServices;
using Portal.Code;
using Security.Tests.Diagnostics;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace Security.Tests.Portal
{
    /// <summary>
    /// The factory a .svc file names: it is given only the service's type name (the .svc's Service attribute).
    /// </summary>
    public class UnityServiceHostFactoryTests
    {
        [Fact]
        public void TheFactoryFindsTheServiceTypeNamedInTheSvcFile()
        {
            using (var environment = new DiagnosticsTestEnvironment(string.Empty))
            {
                var container = new UnityContainer();
                container.RegisterInstance<IConfigurationManager>(environment.ConfigurationManager);
                container.RegisterType<IDiagnosticsService, DiagnosticsService>(new ContainerControlledLifetimeManager());
                UnityServiceHostFactory.SetResolver(container);
                var factory = new UnityServiceHostFactory();
                var addresses = new[] { new Uri("http://127.0.0.1/VersionController.svc") };

                ServiceHostBase host = factory.CreateServiceHost("Brarebex.EvdaDor.WebServices.VersionController", addresses);

                Assert.IsType<IisHostedUnityServiceHost>(host);
                Assert.Equal(typeof(VersionController), host.Description.ServiceType);
                Assert.Throws<InvalidOperationException>(() => factory.CreateServiceHost("Brarebex.EvdaDor.WebServices.NoSuchController", addresses));
            }
        }
    }
}
