using System;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// The trust of all mail addresses of a domain.
    /// </summary>
    [Serializable]
    public class DomainTrustUpdateInfo
    {
        public string Domain { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether signed mails from the domain are trusted.
        /// </summary>
        public bool IsTrusted { get; set; }

        /// <summary>
        /// Gets or sets the level of trust of the domain.
        /// </summary>
        public int TrustLevel { get; set; }
    }
}
