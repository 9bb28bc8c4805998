using System;
using System.Configuration;

namespace Brarebex.EvdaDor.Portal
{
    /// <summary>
    /// A configuration element that stores information about web roles.
    /// </summary>
    public sealed class IntraWebRoleConfigurationRoleConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Contains the address of the target.
        /// </summary>
        [ConfigurationProperty("address")]
        public Uri Address
        {
            // ReSharper disable once PossibleNullReferenceException
            get => (Uri)base["address"];
            // The value is stored as a Uri, and the collection uses it as the element key.
            set => base["address"] = value;
        }

        /// <summary>
        /// The certificate thumbprint of the web server we are trying to access.
        /// </summary>
        [ConfigurationProperty("expectedServerCertificateThumbprint")]
        public string ExpectedServerCertificateThumbprint
        {
            // The value is read back with a direct cast, so a missing attribute yields null.
            get => (string)base["expectedServerCertificateThumbprint"];
            set => base["expectedServerCertificateThumbprint"] = value;
        }
    }
}
