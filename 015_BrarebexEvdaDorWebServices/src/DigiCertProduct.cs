using System;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Represents a DigiCert Product that can be used to
    /// issue a certificate.
    /// </summary>
    [Serializable]
    public class DigiCertProduct
    {
        /// <summary>
        /// Gets or sets the id of the product
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the product
        /// </summary>
        public string Name { get; set; }
    }
}
