/*
 * Adapts a Unity container to the Web API dependency resolver. Resolution failures become null or
 * an empty sequence, and each scope gets a child container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http.Dependencies;
using Unity;
using Unity.Resolution;

namespace Brarebex.EvdaDor.WebServices
{
    public class UnityDependencyResolver : IDependencyResolver
    {
        private readonly IUnityContainer _UnityContainer;

        /// <summary>
        /// Not readonly, because BeginScope sets it through an object initializer.
        /// </summary>
        private bool _IsRootContainer;

        public UnityDependencyResolver(IUnityContainer unityContainer, bool isRootContainer = true)
        {
            _UnityContainer = unityContainer;
            _IsRootContainer = isRootContainer;
        }

        public void Dispose()
        {
            // Only child containers created by BeginScope are disposed; the root container is left
            // to its owner.
            if (!_IsRootContainer)
            {
                _UnityContainer.Dispose();
            }
        }

        public object GetService(Type serviceType)
        {
            try
            {
                return _UnityContainer.Resolve(serviceType);
            }
            catch (ResolutionFailedException)
            {
                // Web API expects null for types the resolver cannot supply, so that it can fall
                // back to its default services.
                return null;
            }
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            try
            {
                return _UnityContainer.ResolveAll(serviceType);
            }
            catch (ResolutionFailedException)
            {
                return Enumerable.Empty<object>();
            }
        }

        public IDependencyScope BeginScope()
        {
            // The initializer overrides the constructor default of true, so disposing this scope
            // disposes its child container.
            return new UnityDependencyResolver(_UnityContainer.CreateChildContainer()) { _IsRootContainer = false };
        }
    }
}
