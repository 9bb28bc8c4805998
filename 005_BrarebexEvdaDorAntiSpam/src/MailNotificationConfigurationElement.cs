using System.Configuration;

namespace Brarebex.EvdaDor.AntiSpam
{
    /// <summary>
    /// The notifications the gateway sends: which of them are switched on, and the administrative
    /// addresses they are sent from, globally and per owned domain.
    /// </summary>
    public sealed class MailNotificationConfigurationElement : ConfigurationElement
    {
        /// <summary>
        ///     Gets the notifications whose status differs from their default, keyed by id.
        /// </summary>
        [ConfigurationProperty("notifications")]
        public UserNotificationConfigurationElementCollection Notifications
        {
            get { return (UserNotificationConfigurationElementCollection)base["notifications"]; }
        }

        /// <summary>
        ///     Gets the administrative address used for all domains without one of their own.
        /// </summary>
        [ConfigurationProperty("globalAdministrativeAddress")]
        public GlobalAdministrativeAddressConfigurationElement GlobalAdministrativeAddress
        {
            get { return (GlobalAdministrativeAddressConfigurationElement)base["globalAdministrativeAddress"]; }
        }

        /// <summary>
        ///     Gets the administrative addresses of single owned domains, keyed by domain.
        /// </summary>
        [ConfigurationProperty("domainAdministrativeAddresses")]
        public DomainAdministrativeAddressConfigurationElementCollection DomainAdministrativeAddresses
        {
            get { return (DomainAdministrativeAddressConfigurationElementCollection)base["domainAdministrativeAddresses"]; }
        }
    }
}
