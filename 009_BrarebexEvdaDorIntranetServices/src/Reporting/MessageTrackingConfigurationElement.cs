using System.Configuration;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.IntranetServices.Reporting
{
    /// <summary>
    /// Holds the configuration element for the message tracking.
    /// </summary>
    public sealed class MessageTrackingConfigurationElement : ExportableConfigurationElement
    {
        /// <summary>
        /// Gets a <see cref="bool"/> indicating if message tracking is enabled.
        /// </summary>
        [ConfigurationProperty("isEnabled", DefaultValue = true)]
        public bool IsEnabled
        {
            get
            {
                return (bool)this["isEnabled"];
            }
            set
            {
                this["isEnabled"] = value;
            }
        }

        /// <summary>
        /// Gets a <see cref="bool"/> indicating if subjects are recorded.
        /// </summary>
        [ConfigurationProperty("areSubjectsRecorded", DefaultValue = true)]
        public bool AreSubjectsRecorded
        {
            get
            {
                return (bool)this["areSubjectsRecorded"];
            }
            set
            {
                this["areSubjectsRecorded"] = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the sender and recipients of messages which cannot be parsed for track should be tracked.
        /// </summary>
        /// <value>
        /// <c>true</c> if the recipients and sender of invalid messages should be tracked; otherwise, <c>false</c>.
        /// </value>
        [ConfigurationProperty("trackInvalidSenderAndRecipients", DefaultValue = false)]
        public bool TrackInvalidSenderAndRecipients
        {
            get
            {
                return (bool)this["trackInvalidSenderAndRecipients"];
            }
            set
            {
                this["trackInvalidSenderAndRecipients"] = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Safeguard service should store all url clicks.
        /// </summary>
        /// <value>
        ///   <c>true</c> if Safeguard should store all url clicks; otherwise, <c>false</c>.
        /// </value>
        [ConfigurationProperty("storeAllUrlSafeguardVisits", DefaultValue = false)]
        public bool StoreAllUrlSafeguardVisits
        {
            get
            {
                return (bool)this["storeAllUrlSafeguardVisits"];
            }
            set
            {
                this["storeAllUrlSafeguardVisits"] = value;
            }
        }
    }
}
