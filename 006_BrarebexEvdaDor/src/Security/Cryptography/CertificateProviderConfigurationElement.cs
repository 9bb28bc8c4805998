using System;
using System.ComponentModel;
using System.Configuration;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.Security.Cryptography
{
    /// <summary>
    /// A certificate authority certificates are enrolled at and revoked through, with the account
    /// this installation has there.
    /// </summary>
    public sealed class CertificateProviderConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets the id of the provider, which enrollment requests name it by.
        /// </summary>
        [ConfigurationProperty("id", IsRequired = true, IsKey = true)]
        public Guid Id
        {
            get { return (Guid)this["id"]; }
            set { this["id"] = value; }
        }

        /// <summary>
        /// Gets or sets the display name of the provider.
        /// </summary>
        [ConfigurationProperty("name")]
        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        /// <summary>
        /// Gets or sets the certificate authority.
        /// </summary>
        [ConfigurationProperty("providerType", IsRequired = true)]
        public CertificateProviderType ProviderType
        {
            get { return (CertificateProviderType)this["providerType"]; }
            set { this["providerType"] = value; }
        }

        /// <summary>
        /// Gets or sets the URL of the enrollment service, or <c>null</c> for the one the certificate authority publishes.
        /// </summary>
        [ConfigurationProperty("serviceUrl", DefaultValue = null)]
        public Uri ServiceUrl
        {
            get { return (Uri)this["serviceUrl"]; }
            set { this["serviceUrl"] = value; }
        }

        /// <summary>
        /// Gets or sets the user name of the account.
        /// </summary>
        [ConfigurationProperty("username")]
        public string Username
        {
            get { return (string)this["username"]; }
            set { this["username"] = value; }
        }

        /// <summary>
        /// Gets or sets the password of the account.
        /// </summary>
        [ConfigurationProperty("password")]
        [TypeConverter(typeof(DpapiProtectedStringConverter))]
        public string Password
        {
            get { return (string)this["password"]; }
            set { this["password"] = value; }
        }

        /// <summary>
        /// Gets or sets the API key of the account, for the certificate authorities that authenticate with one.
        /// </summary>
        [ConfigurationProperty("apiKey")]
        [TypeConverter(typeof(DpapiProtectedStringConverter))]
        public string ApiKey
        {
            get { return (string)this["apiKey"]; }
            set { this["apiKey"] = value; }
        }

        /// <summary>
        /// Gets or sets the thumbprint of the certificate the account authenticates with, for the certificate authorities that require one.
        /// </summary>
        [ConfigurationProperty("clientCertificateThumbprint")]
        public string ClientCertificateThumbprint
        {
            get { return (string)this["clientCertificateThumbprint"]; }
            set { this["clientCertificateThumbprint"] = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether certificates enrolled through the provider are published to OpenKeys.
        /// </summary>
        [ConfigurationProperty("publishToOpenKeys", DefaultValue = false)]
        public bool PublishToOpenKeys
        {
            get { return (bool)this["publishToOpenKeys"]; }
            set { this["publishToOpenKeys"] = value; }
        }
    }
}
