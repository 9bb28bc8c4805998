using System;
using System.Collections.Generic;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Represents the configuration for the DigiCert certificate service.
    /// </summary>
    [Serializable]
    public class DigiCertConfiguration
    {
        /// <summary>
        /// Gets or sets a list of products that can be used when
        /// issuing a certificate.
        /// </summary>
        public List<DigiCertProduct> Products { get; set; }

        /// <summary>
        /// Gets or sets a list of organizations that can be used
        /// when issuing a certificate.
        /// </summary>
        public List<DigiCertOrganization> Organizations { get; set; }
    }

    /// <summary>
    /// Represents a DigiCert organization that can be used to
    /// issue a certificate.
    /// </summary>
    [Serializable]
    public class DigiCertOrganization
    {
        /// <summary>
        /// Gets or sets the id of the organization.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the status of the organization.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets the name of the organization.
        /// </summary>
        public string Name { get; set; }
    }
}
