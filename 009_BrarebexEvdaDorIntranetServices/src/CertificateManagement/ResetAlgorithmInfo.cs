using System;

using Brarebex.Security.Cryptography.Keys;

namespace Brarebex.EvdaDor.IntranetServices.CertificateManagement
{
    /// <summary>
    /// A container for algorithms that should be reseted.
    /// </summary>
    [Serializable]
    public sealed class ResetAlgorithmInfo
    {
        /// <summary>
        /// Gets or sets the domain for which the algorithm should be reset.
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// Gets or sets an encryption algorithm for which the algorithm should be reset.
        /// </summary>
        public EncryptionAlgorithm? SmimeEncryptionAlgorithm { get; set; }

        /// <summary>
        /// Gets or sets an signature algorithm for which the algorithm should be reset.
        /// </summary>
        public MessageIntegrityCheckAlgorithm? SmimeSignatureAlgorithm { get; set; }
    }
}
