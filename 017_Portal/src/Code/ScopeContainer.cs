/*
 * Web API dependency scope backed by a Unity container. Resolution failures become null or an
 * empty sequence instead of exceptions, so Web API can fall back to its own defaults. Disposing
 * the scope disposes the container it was given.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Portal;
using Unity;

namespace Portal.Code
{
    internal class ScopeContainer : System.Web.Http.Dependencies.IDependencyScope
    {
        protected IUnityContainer Container { get; set; }

        public ScopeContainer(IUnityContainer container)
        {
            Container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public object GetService(Type serviceType)
        {
            try
            {
                return Container.Resolve(serviceType);
            }
            catch (ResolutionFailedException)
            {
                return null;
            }
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            try
            {
                return Container.ResolveAll(serviceType);
            }
            catch (ResolutionFailedException)
            {
                return Enumerable.Empty<object>();
            }
        }

        /// <summary>
        /// The scope owns the container, so disposing it also ends the container's use for every
        /// other holder.
        /// </summary>
        public void Dispose()
        {
            Container.Dispose();
        }
    }
}
