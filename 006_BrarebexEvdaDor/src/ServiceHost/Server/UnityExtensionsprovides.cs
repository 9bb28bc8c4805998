/*
 * Plugs a Unity container into WCF so that service objects are resolved from the container instead
 * of being built by WCF. UnityServiceHost holds the container. UnityInstanceProvider, installed as
 * a dispatch runtime's instance provider, fetches the container from the host on each GetInstance
 * and resolves its stored type. UnityInstanceProviderAttribute installs such providers either as a
 * contract behaviour or as a service behaviour that walks every endpoint dispatcher. While
 * opening, the host adds the service-behaviour attributes of the service class, saves the ambient
 * transaction and restores it after opening completes.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

using Microsoft.Extensions.Logging;
using Unity;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.ServiceHost.Server
{
    /// <summary>
    ///     Instance provider that uses Unity for creating instances.
    /// </summary>
    public class UnityInstanceProvider : IInstanceProvider, IContractBehavior
    {
        /// <summary>
        /// The type handed to Unity on every resolve. For providers made by the attribute this is
        /// the contract interface, so the container needs a mapping for it.
        /// </summary>
        private readonly Type _ServiceType;

        /// <summary>
        ///     Initializes a new instance of the <see cref="UnityInstanceProvider" /> class.
        /// </summary>
        /// <param name="type">The type.</param>
        public UnityInstanceProvider(Type type)
        {
            _ServiceType = type;
        }

        /// <summary>
        ///     Returns an instance of the specified <see cref="P:System.ServiceModel.InstanceContext.Host">service host</see>.
        /// </summary>
        /// <param name="instanceContext">The current service host.</param>
        /// <param name="message">
        ///     The message that triggered the creation of a service object. This parameter can be null depending
        ///     on the value of the
        ///     <see cref="P:System.ServiceModel.InstanceContextMode" /> property.
        /// </param>
        /// <returns>
        ///     The service object used to fulfill the request. When null a
        ///     <see
        ///         cref="T:System.ServiceModel.FaultException`1">
        ///         FaultException&lt;ExceptionDetail&gt;
        ///     </see>
        ///     is thrown in the client.
        /// </returns>
        public object GetInstance(InstanceContext instanceContext, Message message)
        {
            // The container is read from the host at call time rather than stored in the provider,
            // so a provider works with whichever UnityServiceHost it is attached to.
            UnityServiceHost unityServiceHost = instanceContext.Host as UnityServiceHost;

            // Hosts of any other type fail on every instance request, since the container is
            // reached only through UnityServiceHost.
            if (unityServiceHost == null)
            {
                throw new InvalidOperationException("The UnityInstanceProvider can only be used on an UnityServiceHost");
            }

            // The message is never consulted, so both GetInstance overloads return the same kind
            // of result.
            return unityServiceHost.UnityContainer.Resolve(_ServiceType);
        }

        /// <summary>
        ///     Returns an instance of the service created from the specified
        ///     <see
        ///         cref="T:System.ServiceModel.InstanceContext" />
        ///     object.
        /// </summary>
        /// <param name="instanceContext">The current service host.</param>
        /// <returns>The service object.</returns>
        public object GetInstance(InstanceContext instanceContext)
        {
            return GetInstance(instanceContext, null);
        }

        /// <summary>
        ///     Called when an <see cref="T:System.ServiceModel.InstanceContext" /> object recycles a service object.
        /// </summary>
        /// <param name="instanceContext">The service's instance context.</param>
        /// <param name="instance">The service object to be recycled.</param>
        public void ReleaseInstance(InstanceContext instanceContext, object instance)
        {
            (instance as IDisposable)?.Dispose();
        }

        /// <summary>
        ///     Confirms that a service description and potential endpoints are compatible with the behaviors specified by the
        ///     operation.
        /// </summary>
        /// <param name="contractDescription">The contract being validated.</param>
        /// <param name="endpoint">The service endpoint.</param>
        public void Validate(ContractDescription contractDescription, ServiceEndpoint endpoint)
        {
            // Nothing to do here
        }

        /// <summary>
        ///     Configures any binding elements to support either the client or service runtime for the behavior.
        /// </summary>
        /// <param name="contractDescription">The contract description to buind to.</param>
        /// <param name="endpoint">The service endpoint to bind to.</param>
        /// <param name="dispatchRuntime">The contract dispatch mechanism.</param>
        public void ApplyDispatchBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, DispatchRuntime dispatchRuntime)
        {
            // Makes this provider the instance provider for every endpoint the behaviour is
            // applied to, resolving the type given at construction.
            dispatchRuntime.InstanceProvider = this;
        }

        /// <summary>
        ///     Configures an endpoint to support the client or service run time behavior.
        /// </summary>
        /// <param name="contractDescription">The contract being modified.</param>
        /// <param name="endpoint">The ServiceEndpoint being modified.</param>
        /// <param name="clientRuntime">The client runtime.</param>
        public void ApplyClientBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // Nothing to do here
        }

        /// <summary>
        ///     Implement to pass data at runtime to bindings to support custom behavior.
        /// </summary>
        /// <param name="contractDescription">The contract being modified.</param>
        /// <param name="endpoint">The ServiceEndpoint being modified.</param>
        /// <param name="bindingParameters">Custom objects to which binding elements have access.</param>
        public void AddBindingParameters(ContractDescription contractDescription, ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
            // Nothing to do here
        }
    }

    /// <summary>
    ///     Instance provider attribute that uses Unity for creating instances.
    /// </summary>
    [MeansImplicitUse]
    public class UnityInstanceProviderAttribute : Attribute, IContractBehaviorAttribute, IContractBehavior, IServiceBehavior
    {
        /// <summary>
        ///     Gets or sets the target contract.
        /// </summary>
        /// <value>The target contract.</value>
        public Type TargetContract { get; set; }

        /// <summary>
        ///     Confirms that a service description and potential endpoints are compatible with the behaviors specified by the
        ///     operation.
        /// </summary>
        /// <param name="contractDescription">The contract being validated.</param>
        /// <param name="endpoint">The service endpoint.</param>
        public void Validate(ContractDescription contractDescription, ServiceEndpoint endpoint)
        {
            // Nothing to do here
        }

        /// <summary>
        ///     Configures any binding elements to support either the client or service runtime for the behavior.
        /// </summary>
        /// <param name="contractDescription">The contract description to buind to.</param>
        /// <param name="endpoint">The service endpoint to bind to.</param>
        /// <param name="dispatchRuntime">The contract dispatch mechanism.</param>
        public void ApplyDispatchBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, DispatchRuntime dispatchRuntime)
        {
            // Resolves the contract type, such as an interface, so the container must map that
            // interface to an implementation.
            dispatchRuntime.InstanceProvider = new UnityInstanceProvider(contractDescription.ContractType);
        }

        /// <summary>
        ///     Sets the Unity instance provider of each endpoint's contract, as the contract behaviour does, on every endpoint,
        ///     including those the runtime adds while opening (Mono adds its default endpoints after OnOpening, and its WCF
        ///     applies no contract behaviour the service class carries).
        /// </summary>
        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            // For each endpoint in the description, every runtime endpoint dispatcher with the
            // same contract name and namespace gets its own new provider.
            foreach (ServiceEndpoint endpoint in serviceDescription.Endpoints)
            {
                // Matching uses contract name and namespace, not address, so dispatchers added for
                // the same contract while opening are covered too; channel dispatchers of other
                // kinds are dropped by OfType.
                foreach (EndpointDispatcher endpointDispatcher in serviceHostBase.ChannelDispatchers.OfType<ChannelDispatcher>().SelectMany(d => d.Endpoints)
                    .Where(e => e.ContractName == endpoint.Contract.Name && e.ContractNamespace == endpoint.Contract.Namespace))
                {
                    // Each dispatcher gets a fresh provider that resolves the contract type of the
                    // description endpoint it matched.
                    endpointDispatcher.DispatchRuntime.InstanceProvider = new UnityInstanceProvider(endpoint.Contract.ContractType);
                }
            }
        }

        /// <summary>
        /// Implemented explicitly, so only the contract-behaviour Validate appears on the
        /// attribute's public surface.
        /// </summary>
        void IServiceBehavior.Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            // Nothing to do here
        }

        void IServiceBehavior.AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, System.Collections.ObjectModel.Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
            // Nothing to do here
        }

        /// <summary>
        ///     Configures an endpoint to support the client or service run time behavior.
        /// </summary>
        /// <param name="contractDescription">The contract being modified.</param>
        /// <param name="endpoint">The ServiceEndpoint being modified.</param>
        /// <param name="clientRuntime">The client runtime.</param>
        public void ApplyClientBehavior(ContractDescription contractDescription, ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // Nothing to do here
        }

        /// <summary>
        ///     Implement to pass data at runtime to bindings to support custom behavior.
        /// </summary>
        /// <param name="contractDescription">The contract being modified.</param>
        /// <param name="endpoint">The ServiceEndpoint being modified.</param>
        /// <param name="bindingParameters">Custom objects to which binding elements have access.</param>
        public void AddBindingParameters(ContractDescription contractDescription, ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
            // Nothing to do here
        }
    }

    /// <summary>
    ///     Service host that uses unity for creating instances.
    /// </summary>
    public class UnityServiceHost : System.ServiceModel.ServiceHost
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="UnityServiceHost" /> class.
        /// </summary>
        /// <param name="serviceType">Type of the service.</param>
        /// <param name="unityContainer">The unity container.</param>
        /// <param name="baseAddresses">The base addresses.</param>
        public UnityServiceHost([NotNull] Type serviceType, IUnityContainer unityContainer, [NotNull] params Uri[] baseAddresses) : base(serviceType, baseAddresses)
        {
            // Both constructors store the container without a check; UnityInstanceProvider reads
            // it through this property for every instance.
            UnityContainer = unityContainer;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="UnityServiceHost" /> class using an existing object instance.
        /// </summary>
        /// <param name="singletonInstance">The singleton instance.</param>
        /// <param name="unityContainer">The unity container.</param>
        /// <param name="baseAddresses">The base addresses.</param>
        public UnityServiceHost([NotNull] object singletonInstance, IUnityContainer unityContainer, [NotNull] params Uri[] baseAddresses) : base(singletonInstance, baseAddresses)
        {
            // With an existing instance, WCF hosts that object as a singleton; the container is
            // still stored for any provider attached to this host.
            UnityContainer = unityContainer;
        }

        /// <summary>
        /// Set only by the constructors; nothing else in the class uses the private setter.
        /// </summary>
        public IUnityContainer UnityContainer { get; private set; }

        /// <summary>
        /// Holds the ambient transaction of the thread that opens the host, from OnOpening until
        /// OnOpened.
        /// </summary>
        private System.Transactions.Transaction _OpenersTransaction;

        /// <summary>
        ///     Adds the service behaviours the service class carries as attributes ([UnityInstanceProvider]) where the runtime
        ///     has not done so (Mono's WCF reads none from the class).
        /// </summary>
        protected override void OnOpening()
        {
            // Reads the service class attributes, including inherited ones, and keeps those that
            // implement IServiceBehavior, such as UnityInstanceProviderAttribute.
            foreach (IServiceBehavior behavior in Description.ServiceType.GetCustomAttributes(true).OfType<IServiceBehavior>())
            {
                // The check is by behaviour type, so an attribute is skipped when a behaviour of
                // exactly that type is already present, which also keeps Add from throwing on a
                // duplicate type.
                if (!Description.Behaviors.Contains(behavior.GetType()))
                {
                    Description.Behaviors.Add(behavior);
                }
            }

            // Captured before base.OnOpening, so it reflects the thread's state before any
            // listener opens.
            _OpenersTransaction = System.Transactions.Transaction.Current;
            base.OnOpening();
        }

        /// <summary>
        ///     Gives the thread that opened the host its ambient transaction back: Mono's transaction channel listener
        ///     opens a TransactionScope it never disposes, and the database connections of that thread would join its transaction.
        /// </summary>
        protected override void OnOpened()
        {
            // base.OnOpened runs first, and only afterwards is the ambient transaction reset, so
            // any transaction set during opening is replaced.
            base.OnOpened();
            // If the opening thread had no ambient transaction, this sets Current back to null.
            System.Transactions.Transaction.Current = _OpenersTransaction;
        }
    }
}
