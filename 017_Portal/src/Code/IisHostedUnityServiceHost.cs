/*
 * Service host that, when adding default endpoints, gives each implemented contract one HTTPS
 * endpoint at the base address. The CertificateManager service gets the Windows-authentication
 * HTTPS binding, and every other service gets the certificate binding. Each endpoint's address is
 * switched to the https scheme, and serialization behavior is configured on it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Security;

using JetBrains.Annotations;

using Brarebex.EvdaDor.ServiceHost.Server;
using Brarebex.EvdaDor.WebServices;

using Unity;

namespace Portal.Code
{
	public class IisHostedUnityServiceHost : UnityServiceHost
	{
		private readonly Type _ServiceType;

		public IisHostedUnityServiceHost([NotNull] Type serviceType, IUnityContainer unityContainer, [NotNull] params Uri[] baseAddresses) : base(serviceType, unityContainer, baseAddresses)
		{
			_ServiceType = serviceType;
		}

		public override ReadOnlyCollection<ServiceEndpoint> AddDefaultEndpoints()
		{
			List<ServiceEndpoint> endpoints = new List<ServiceEndpoint>();

			foreach (var contract in ImplementedContracts)
			{
				var binding = _ServiceType == typeof(CertificateManager) ? Brarebex.ServiceModel.Server.CommonBindings.HttpsWindowsBinding : Brarebex.ServiceModel.Server.CommonBindings.HttpsCertificateBinding;
				var endpoint = AddServiceEndpoint(contract.Value.ContractType, binding, string.Empty);
				// Only the scheme of the address assigned by the host is replaced; host and path
				// stay as they were.
				var uriBuilder = new UriBuilder(endpoint.Address.Uri) { Scheme = Uri.UriSchemeHttps };
				endpoint.Address = new EndpointAddress(uriBuilder.Uri);
				Brarebex.ServiceModel.Server.CommonBindings.ConfigureSerializationBehavior(endpoint);
				endpoints.Add(endpoint);
			}

			return new ReadOnlyCollection<ServiceEndpoint>(endpoints);
		}
	}
}
