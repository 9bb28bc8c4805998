using System.Configuration;

namespace Brarebex.EvdaDor.AntiSpam
{
    /// <summary>
    /// Whether a notification, identified by its id, is sent.
    /// </summary>
    public sealed class UserNotificationConfigurationElement : ConfigurationElement
    {
        /// <summary>
        ///     Gets or sets the id of the notification.
        /// </summary>
        [ConfigurationProperty("id", IsRequired = true, IsKey = true)]
        public string Id
        {
            get { return (string)base["id"]; }
            set { base["id"] = value; }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether the notification is sent.
        /// </summary>
        [ConfigurationProperty("isEnabled", DefaultValue = true)]
        public bool IsEnabled
        {
            get { return (bool)base["isEnabled"]; }
            set { base["isEnabled"] = value; }
        }
    }
}
