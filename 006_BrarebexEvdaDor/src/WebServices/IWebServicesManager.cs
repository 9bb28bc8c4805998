using System;
using System.Collections.Generic;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Hosts the web services of a server.
    /// </summary>
    public interface IWebServicesManager
    {
        /// <summary>
        /// Makes the given types known to the serializers of every web service.
        /// </summary>
        void RegisterKnownTypes(IEnumerable<Type> types);
    }
}
