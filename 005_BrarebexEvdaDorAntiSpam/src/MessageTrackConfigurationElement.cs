using System.Configuration;

namespace Brarebex.EvdaDor.AntiSpam
{
    /// <summary>
    /// Sealed element holding message-track switches; tracking and subject inclusion default to
    /// true, tracking of invalid addresses to false.
    /// </summary>
    public sealed class MessageTrackConfigurationElement : ConfigurationElement
    {
        /// <summary>
        ///     Gets or sets a value indicating whether message tracks should be created or not.
        /// </summary>
        [ConfigurationProperty("isEnabled", DefaultValue = true, IsRequired = false)]
        public bool IsEnabled
        {
            get { return (bool)base["isEnabled"]; }
            set { base["isEnabled"] = value; }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether message tracks should contain the Mail Subject.
        /// </summary>
        [ConfigurationProperty("includeSubjectInMessageTracks", DefaultValue = true, IsRequired = false)]
        public bool IncludeSubjectInMessageTracks
        {
            get { return (bool)base["includeSubjectInMessageTracks"]; }
            set { base["includeSubjectInMessageTracks"] = value; }
        }

        /// <summary>
        ///     Gets or sets a value which a value indicating, if invalid sender and recipient addresses should be tracked. This
        ///     options defaults by false.
        /// </summary>
        [ConfigurationProperty("trackInvalidSenderAndRecipients", DefaultValue = false)]
        public bool TrackInvalidSenderAndRecipients
        {
            get { return (bool)base["trackInvalidSenderAndRecipients"]; }
            set { base["trackInvalidSenderAndRecipients"] = value; }
        }
    }
}
