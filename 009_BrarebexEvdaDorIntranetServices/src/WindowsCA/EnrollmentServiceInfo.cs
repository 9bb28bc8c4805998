using System;
using System.Collections.Generic;

namespace Brarebex.EvdaDor.IntranetServices.WindowsCA
{
    /// <summary>
    /// Describes a enrollment services with certificate templates like defined in active directory.
    /// </summary>
    [Serializable]
    public class EnrollmentServiceInfo
    {
        /// <summary>
        /// Gets or sets the dns host name of the services
        /// </summary>
        public string DnsHostName { get; set; }

        /// <summary>
        /// Gets or sets the list of certificate templates offered by the service.
        /// </summary>
        public IList<CertificateTemplateInfo> CertificateTemplates { get; set; }

        /// <summary>
        /// Gets or sets the certificate authority.
        /// </summary>
        public string CertificateAuthority { get; set; }
    }
}
