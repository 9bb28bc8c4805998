using System;

using Brarebex.EvdaDor.Security;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// A certificate or PGP key as it is passed through the web services: its thumbprint, its
    /// public part in serialized form, and whether it could be loaded.
    /// </summary>
    [Serializable]
    public class SerializedKeyEntry
    {
        /// <summary>
        /// Gets or sets the thumbprint of an X.509 certificate or the fingerprint of a PGP key.
        /// </summary>
        public string Thumbprint { get; set; }

        /// <summary>
        /// Gets or sets the public key: the DER encoded certificate, or the PGP public key ring.
        /// Null when <see cref="LoadResult"/> is <see cref="CertificateLoadResult.NotFound"/>.
        /// </summary>
        public byte[] Key { get; set; }

        /// <summary>
        /// Gets or sets whether the key could be loaded.
        /// </summary>
        public CertificateLoadResult LoadResult { get; set; }

        /// <summary>
        /// Gets or sets the kind of key held in <see cref="Key"/>.
        /// </summary>
        public KeyType KeyType { get; set; }

        public override string ToString()
        {
            return LoadResult == CertificateLoadResult.Loaded ? Thumbprint : Thumbprint + " (not found)";
        }
    }
}
