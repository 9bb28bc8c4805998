using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.AntiSpam
{
    /// <summary>
    /// Marked as used implicitly because the configuration system instantiates it through the
    /// parent section's property.
    /// </summary>
    [UsedImplicitly]
    public class MailGatewayHeadersConfigurationElement : ConfigurationElement
    {
        /// <summary>
        ///     Gets or sets a value indicating whether headers should be created on messages, that where created or received by
        ///     EvdaDor
        /// </summary>
        [ConfigurationProperty("createOnInboundMails", DefaultValue = true)]
        public bool CreateOnInboundMails
        {
            get { return (bool)base["createOnInboundMails"]; }
            set { base["createOnInboundMails"] = value; }
        }

        /// <summary>
        ///     Gets or sets an unique Identifier for the Sender.
        /// </summary>
        [ConfigurationProperty("uniqueIdentifier")]
        public string UniqueIdentifier
        {
            get { return (string)base["uniqueIdentifier"]; }
            set { base["uniqueIdentifier"] = value; }
        }
    }
}
