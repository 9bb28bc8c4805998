using System;
using System.Security.Cryptography.X509Certificates;

namespace Brarebex.EvdaDor.IntranetServices.WindowsCA
{
    /// <summary>
    /// Describes a single certificate template as defined in Active Directory.
    /// </summary>
    [Serializable]
    public class CertificateTemplateInfo
    {
        /// <summary>
        /// Gets or sets the minimal key size.
        /// </summary>
        public int MinimalKeySize { get; set; }

        /// <summary>
        /// Gets or sets the internal name.
        /// </summary>
        public string InternalName { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets a set of flags describing problems within the certificate template.
        /// </summary>
        public TemplateIssues TemplateIssues { get; set; }
    }
}
