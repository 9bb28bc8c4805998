using System;
using System.Collections.Generic;

namespace Brarebex.EvdaDor.Security
{
    /// <summary>
    /// Selects the certificates or PGP keys to export and how they are exported.
    /// </summary>
    [Serializable]
    public class KeyExportInfo
    {
        /// <summary>
        /// Gets or sets the thumbprints of the certificates or the footprints of the PGP keys.
        /// </summary>
        public IList<string> Thumbprints { get; set; }

        public KeyMergeOption MergeOption { get; set; }

        public KeyExportOption ExportOption { get; set; }

        /// <summary>
        /// Gets or sets the password that protects the exported private keys. It is not used if only public keys are
        /// exported.
        /// </summary>
        public string Password { get; set; }
    }
}
