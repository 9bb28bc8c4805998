using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Portal
{
    /// <summary>
    /// A configuration element that stores authentication information.
    /// </summary>
    [UsedImplicitly]
    public sealed class IntraWebRoleAuthenticationConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// The certificate thumprint of the client certificate to use.
        /// </summary>
        [ConfigurationProperty("clientCertificateThumbprint")]
        public string ClientCertificateThumbprint
        {
            // ReSharper disable once PossibleNullReferenceException
            get => (string)base["clientCertificateThumbprint"];
            // The value is kept in the element's property bag under the same name as the XML
            // attribute, so renaming one requires renaming the other.
            set => base["clientCertificateThumbprint"] = value;
        }
    }
}
