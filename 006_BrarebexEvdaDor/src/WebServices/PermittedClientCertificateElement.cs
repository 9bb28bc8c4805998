using System.Configuration;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// A client certificate permitted to call the web services.
    /// </summary>
    public sealed class PermittedClientCertificateElement : ConfigurationElement
    {
        [ConfigurationProperty("subjectName", IsRequired = true)]
        public string SubjectName
        {
            get => (string)this["subjectName"];
            set => this["subjectName"] = value;
        }

        [ConfigurationProperty("certificateThumbprint", IsRequired = true)]
        public string CertificateThumbprint
        {
            get => (string)this["certificateThumbprint"];
            set => this["certificateThumbprint"] = value;
        }

        /// <summary>
        /// Gets the name WCF gives the identity of a caller authenticated with this certificate:
        /// the subject, a semicolon and the thumbprint.
        /// </summary>
        public string Key => SubjectName + "; " + CertificateThumbprint;
    }
}
