using System;
using JetBrains.Annotations;
using Brarebex.EvdaDor.Dmarc;

namespace Brarebex.EvdaDor.Net.Smtp.Dmarc
{
    /// <summary>
    /// Represents the base class for dkim signature providers
    /// </summary>
    public abstract class DkimSignatureProvider
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DkimSignatureProvider"/> class
        /// </summary>
        /// <param name="selector">The dns dkim selector name</param>
        /// <param name="domain">The domain identifier</param>
        protected DkimSignatureProvider([NotNull] string selector, [NotNull] string domain)
        {
            // Selector and domain are required because both are written into every signature
            // header this provider produces.
            this.Selector = selector ?? throw new ArgumentNullException(nameof(selector));
            this.Domain = domain ?? throw new ArgumentNullException(nameof(domain));
        }

        /// <summary>
        /// Gets the dns dkim selector name
        /// </summary>
        public string Selector { get; }

        /// <summary>
        /// Gets the domain identifier
        /// </summary>
        public string Domain { get; }

        /// <summary>
        /// Gets the hash algorithm used for signing the header
        /// </summary>
        public abstract DkimAlgorithm SignatureAlgorithm { get; }

        /// <summary>
        /// Signs the given data and retrieves the signed value
        /// </summary>
        /// <param name="data">The data to sign</param>
        /// <returns>The signed data</returns>
        public abstract byte[] SignHeaderData(byte[] data);
    }
}
