using System.ComponentModel;
using System.Configuration;

using Brarebex.Net;

namespace Brarebex.EvdaDor.AntiSpam
{
    /// <summary>
    /// The base class of the administrative addresses: the address notifications are sent from
    /// and replies go to, and the display name shown with it.
    /// </summary>
    public abstract class AdministrativeAddressConfigurationElement : ConfigurationElement
    {
        /// <summary>
        ///     Gets or sets the administrative address, or <c>null</c> if none is configured.
        /// </summary>
        [ConfigurationProperty("address")]
        [TypeConverter(typeof(EmailAddressTypeConverter))]
        public EmailAddress Address
        {
            get { return (EmailAddress)base["address"]; }
            set { base["address"] = value; }
        }

        /// <summary>
        ///     Gets or sets the display name shown with the address.
        /// </summary>
        [ConfigurationProperty("displayName", DefaultValue = "")]
        public string DisplayName
        {
            get { return (string)base["displayName"]; }
            set { base["displayName"] = value; }
        }
    }
}
