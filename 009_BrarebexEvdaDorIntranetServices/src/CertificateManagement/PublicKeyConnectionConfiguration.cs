using System;
using System.Collections.Generic;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Security.PublicKeyLookup;

namespace Brarebex.EvdaDor.IntranetServices.CertificateManagement
{
    /// <summary>
    /// Represents the configuration of the public key connections.
    /// </summary>
    [Serializable]
    public class PublicKeyConnectionConfiguration : List<PublicKeyConnection>
    {
        /// <summary>
        /// Gets or sets a value indicating whether to use the free openkeys online lookup.
        /// </summary>
        [PublicAPI]
        public bool UseOpenKeysLookup { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PublicKeyConnectionConfiguration"/> class.
        /// </summary>
        /// <param name="useOpenKeysLookup">If set to <c>true</c> to use open keys lookup.</param>
        /// <param name="connections">The connections.</param>
        public PublicKeyConnectionConfiguration(bool useOpenKeysLookup, IEnumerable<PublicKeyConnection> connections) : base(connections)
        {
            // The base List constructor copies the connections and throws ArgumentNullException
            // when the sequence is null.
            UseOpenKeysLookup = useOpenKeysLookup;
        }
    }
}
