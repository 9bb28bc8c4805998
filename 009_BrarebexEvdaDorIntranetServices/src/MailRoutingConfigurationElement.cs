namespace Brarebex.EvdaDor.IntranetServices
{
    using System.Configuration;

    using Brarebex.Configuration;
    using Brarebex.EvdaDor.Configuration;
    using Brarebex.EvdaDor.MailRouting;

    using JetBrains.Annotations;
    
    /// <summary>
    /// A mail routing configuration main element that defines how to process and route incoming and outgoing e-mails.
    /// </summary>
    [UsedImplicitly]
    public sealed class MailRoutingConfigurationElement : ExportableConfigurationElement
    {
        /// <summary>
        /// Gets the configuration element that represents the send connectors.
        /// </summary>
        [ConfigurationProperty("sendConnectors")]
        public SendConnectorsConfigurationElement SendConnectors => (SendConnectorsConfigurationElement)this["sendConnectors"];

        /// <summary>
        /// Gets the configuration element that represents the receive connectors.
        /// </summary>
        [ConfigurationProperty("receiveConnectors")]
        public ReceiveConnectorsConfigurationElement ReceiveConnectors => (ReceiveConnectorsConfigurationElement)this["receiveConnectors"];

        /// <summary>
        /// Gets how an SMTP dispatcher is selected based on the incoming SMTP connection.
        /// </summary>
        /// <value> How an SMTP dispatcher is selected based on the incoming SMTP connection. </value>
        [ConfigurationProperty("inboundDelivery")]
        public SmtpDispatcherSelectionConfigurationElement InboundDelivery => (SmtpDispatcherSelectionConfigurationElement)this["inboundDelivery"];

        /// <summary>
        /// Gets settings regarding Mentana Claimsoft.
        /// </summary>
        [ConfigurationProperty("mentanaClaimsoft")]
        public MentanaClaimsoftConfigurationElement MentanaClaimsoft => (MentanaClaimsoftConfigurationElement)this["mentanaClaimsoft"];

        /// <summary>
        /// Gets settings for T-Systems DE-Mail provider.
        /// </summary>
        [ConfigurationProperty("telekomDeMailProvider")]
        public IntranetRoleTelekomDeMailProviderConfigurationElementCollection TelekomDeMailProviders => (IntranetRoleTelekomDeMailProviderConfigurationElementCollection)this["telekomDeMailProvider"];
    }
}
