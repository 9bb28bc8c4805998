using System.Collections.Generic;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// A connector that runs only on the gateway roles it is associated with.
    /// </summary>
    public interface IScopedConnector
    {
        /// <summary>
        /// Gets or sets the identifiers of the gateway roles this connector belongs to.
        /// </summary>
        IList<string> AssociatedGatewayRoles { get; set; }
    }
}
