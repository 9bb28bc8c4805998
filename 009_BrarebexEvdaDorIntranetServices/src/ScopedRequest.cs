using System.Collections.Generic;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// Represents a request that is executed by one or more remote gateway roles.
    /// </summary>
    /// <typeparam name="T">The type of the request data.</typeparam>
    public class ScopedRequest<T>
    {
        /// <summary>
        /// Gets or sets the identifiers of the gateway roles the request is sent to. A <see langword="null" /> or
        /// empty list sends the request to every gateway role.
        /// </summary>
        public IList<string> GatewayRoles { get; set; }

        public T Request { get; set; }
    }
}
