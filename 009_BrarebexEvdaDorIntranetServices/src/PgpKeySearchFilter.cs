using System;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// Selects PGP keys by their identity, one page at a time.
    /// </summary>
    [Serializable]
    public class PgpKeySearchFilter
    {
        /// <summary>
        /// Gets or sets the text that an identity or the footprint of the key must contain, or
        /// <see langword="null" /> for every key.
        /// </summary>
        public string SearchText { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether only keys with a secret key are returned.
        /// </summary>
        public bool OnlyWithPrivateKey { get; set; }

        public int RowOffset { get; set; }

        public int RowCount { get; set; }
    }
}
