/*
 * Exposes the proxy's settings as a System.Configuration section, with each property reading its
 * child element, collection or attribute by name through the base indexer. Open reads the section
 * from an IConfigurationManager under one fixed section name, and Create registers a new instance
 * there under the same name. During loading, OnDeserializeUnrecognizedAttribute and
 * OnDeserializeUnrecognizedElement accept a few extra names. One attribute and one element are
 * ignored, and some timeout and encoding attributes set on the section itself are redirected into
 * their child elements. HostDomain falls back to the machine's own name when no value is
 * configured.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Xml;

using JetBrains.Annotations;

using Brarebex.Configuration;
using Brarebex.EvdaDor.Configuration;
using Brarebex.EvdaDor.MailRouting;

using ConnectionLimitsConfigurationConfigurationElement = Brarebex.EvdaDor.Configuration.ConnectionLimitsConfigurationConfigurationElement;

namespace Brarebex.EvdaDor.ProxySystem
{
    [System.ComponentModel.Localizable(false)]
    public sealed class ProxyConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// The public parameterless constructor lets the configuration system create the section
        /// itself. The outbound dispatcher property is registered here in code rather than by
        /// attribute, so in this class it can be read only through the base indexer with the key
        /// outboundDispatcherConfiguration.
        /// </summary>
        [UsedImplicitly]
        public ProxyConfigurationSection()
        {
            Properties.Add(new ConfigurationProperty("outboundDispatcherConfiguration", typeof(SmtpDispatcherSelectionConfigurationElement)));
        }

        /// <summary>
        /// Open looks the section up under this key and Create registers it under the same key.
        /// Configuration files that use the key would no longer match this class if it changed.
        /// </summary>
        private const string ConfigurationSectionName = "brarebex.evdador.proxyconfiguration";

        /// <summary>
        ///     Gets the configuration for XClient support. The xClient command must be supported by
        ///     postfix on the other party.
        /// </summary>
        [ConfigurationProperty("xClientSupport")]
        public XClientSettingConfigurationElementCollection XClientSettings =>
            (XClientSettingConfigurationElementCollection)base["xClientSupport"];

        /// <summary>
        ///     Configuration for the protocol limits.
        /// </summary>
        [ConfigurationProperty("protocolLimits")]
        public ProtocolLimitsConfigurationElement ProtocolLimits => (ProtocolLimitsConfigurationElement)base["protocolLimits"];

        /// <summary>
        ///     Timeouts for the different steps of connection
        /// </summary>
        [ConfigurationProperty("connectionTimeouts")]
        public ConnectionTimeoutsConfigurationElement ConnectionTimeouts =>
            (ConnectionTimeoutsConfigurationElement)base["connectionTimeouts"];

        /// <summary>
        ///     Connection limits.
        /// </summary>
        [ConfigurationProperty("connectionLimits")]
        public ConnectionLimitsConfigurationConfigurationElement ConnectionLimits =>
            (ConnectionLimitsConfigurationConfigurationElement)base["connectionLimits"];

        /// <summary>
        ///     Gets all sender connectors
        /// </summary>
        [ConfigurationProperty("connectors")]
        public SendConnectorConfigurationElementCollection SendConnectors =>
            (SendConnectorConfigurationElementCollection)base["connectors"];

        /// <summary>
        ///     Gets all receiver connectors
        /// </summary>
        [ConfigurationProperty("receiveConnectors")]
        public ReceiveConnectorConfigurationElementCollection ReceiveConnectors =>
            (ReceiveConnectorConfigurationElementCollection)base["receiveConnectors"];

        /// <summary>
        ///     Gets the dispatcher used to determine responsibilities for inbound mails.
        /// </summary>
        [ConfigurationProperty("inboundDispatcherConfiguration")]
        public SmtpDispatcherSelectionConfigurationElement InboundDispatcherConfiguration =>
            (SmtpDispatcherSelectionConfigurationElement)base["inboundDispatcherConfiguration"];

        /// <summary>
        ///     Gets or sets the individual strings used in protocol or status messages.
        /// </summary>
        [ConfigurationProperty("strings")]
        public ProtocolStringsConfigurationElement ProtocolStrings => (ProtocolStringsConfigurationElement)base["strings"];

        /// <summary>
        ///     Gets the configuration for invalid mail dispatching
        /// </summary>
        [ConfigurationProperty("dispatchInvalidMails")]
        public DispatchInvalidMailsConfigurationElement DispatchInvalidMails =>
            (DispatchInvalidMailsConfigurationElement)base["dispatchInvalidMails"];

        /// <summary>
        /// Each element-typed property returns the element the base indexer holds for its key.
        /// System.Configuration creates a default instance when the XML omits the element, so
        /// reading an absent element still yields an object.
        /// </summary>
        [ConfigurationProperty("encodingOptions")]
        public EncodingOptionsConfigurationElement EncodingOptions => (EncodingOptionsConfigurationElement)base["encodingOptions"];

        [ConfigurationProperty("connectionLogging")]
        public ConnectionLoggingConfigurationConfigurationElement ConnectionLogging =>
            (ConnectionLoggingConfigurationConfigurationElement)base["connectionLogging"];

        [ConfigurationProperty("dispatchJobs")]
        public DispatchJobConfigurationElement DispatchJobs => (DispatchJobConfigurationElement)base["dispatchJobs"];

        [ConfigurationProperty("smtpLogging")]
        public SmtpLoggingConfigurationElement SmtpLogging => (SmtpLoggingConfigurationElement)base["smtpLogging"];

        /// <summary>
        /// The property name and the XML key differ here: the loopDetection element is exposed as
        /// MailDuplicateDetection.
        /// </summary>
        [ConfigurationProperty("loopDetection")]
        public LoopDetectionConfigurationElement MailDuplicateDetection => (LoopDetectionConfigurationElement)base["loopDetection"];

        /// <summary>
        /// Defaults to true when the attribute is absent, so Received headers are added unless the
        /// configuration turns them off.
        /// </summary>
        [ConfigurationProperty("addReceivedHeaderToInboundEmails", DefaultValue = true)]
        public bool AddReceivedHeaderToInboundEmails
        {
            get => (bool)base["addReceivedHeaderToInboundEmails"];
            set => base["addReceivedHeaderToInboundEmails"] = value;
        }

        [ConfigurationProperty("addReceivedHeaderToOutboundEmails", DefaultValue = true)]
        public bool AddReceivedHeaderToOutboundEmails
        {
            get => (bool)base["addReceivedHeaderToOutboundEmails"];
            set => base["addReceivedHeaderToOutboundEmails"] = value;
        }

        /// <summary>
        /// Returns the stored value as is, without the machine-name fallback that HostDomain
        /// applies, so callers can tell whether a domain was configured at all.
        /// </summary>
        public string RawHostDomain => (string)base["hostDomain"];

        [ConfigurationProperty("hostDomain")]
        public string HostDomain
        {
            get
            {
                // An empty or missing attribute means no domain was configured.
                string hostDomain = (string)base["hostDomain"];

                if (String.IsNullOrEmpty(hostDomain))
                {
                    // Falls back to the local machine's identity: the host name alone, or host and
                    // domain joined by a dot. For example, host mx1 in domain example.org gives
                    // mx1.example.org.
                    IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
                    if (properties.DomainName.IsNullOrEmpty())
                    {
                        return properties.HostName;
                    }

                    return properties.HostName + "." + properties.DomainName;
                }

                return hostDomain;
            }
            set
            {
                // Compares against the getter's result, fallback included. So assigning the
                // machine-derived name while nothing is stored leaves the attribute empty, and the
                // fallback keeps being computed on each read.
                if (value == HostDomain)
                    return;
                base["hostDomain"] = value;
            }
        }

        [ConfigurationProperty("smtpServicePointConfiguration")]
        public SmtpServicePointConfigurationElement SmtpServicePointConfiguration =>
            (SmtpServicePointConfigurationElement)base["smtpServicePointConfiguration"];

        /// <summary>
        /// Cache for the queue configuration element, filled on the first read of
        /// QueueConfiguration.
        /// </summary>
        private QueueConfigurationElement _QueueConfigurationElement;

        [ConfigurationProperty("queueConfiguration")]
        public QueueConfigurationElement QueueConfiguration
        {
            get
            {
                // Later reads return this same instance without going through the base indexer
                // again.
                if (_QueueConfigurationElement == null)
                {
                    _QueueConfigurationElement = (QueueConfigurationElement)base["queueConfiguration"];
                }
                return _QueueConfigurationElement;
            }
        }

#pragma warning disable 612 // Type or member is obsolete

        /// <summary>
        /// Its element type is marked obsolete, so the compiler warning that its use would raise is
        /// switched off for this property only.
        /// </summary>
        [ConfigurationProperty("deliveryStatusMessageConfiguration")]
        public DeliveryStatusMessageConfigurationElement DeliveryStatusMessageConfiguration =>
            (DeliveryStatusMessageConfigurationElement)base["deliveryStatusMessageConfiguration"];

#pragma warning restore 612 // Type or member is obsolete

        [ConfigurationProperty("headerRemovalRules")]
        public HeaderRemovalRuleConfigurationElementCollection HeaderRemovalRules =>
            (HeaderRemovalRuleConfigurationElementCollection)base["headerRemovalRules"];

        /// <summary>
        /// Returning true tells the configuration loader that the attribute was handled, so no
        /// error is raised for it. Any other name goes to the base class, whose default does not
        /// accept it and so makes the load fail.
        /// </summary>
        protected override bool OnDeserializeUnrecognizedAttribute(string name, string value)
        {
            // Accepted and discarded; the value has no effect.
            if (name == "minimumNumberOfConcurrentSessions")
            {
                return true;
            }

            // Encoding and timeout attributes given on the section itself are written into the
            // matching child element instead of being rejected.
            if (name == "defaultEncodingForNonAsciiMails")
            {
                EncodingOptions.DefaultEncodingForNonAsciiMails = value;
                return true;
            }

            if (name == "clientEnvelopeTimeout")
            {
                // TimeSpan.Parse with the invariant culture reads a value such as 00:05:00 as five
                // minutes; a malformed value makes Parse throw.
                ConnectionTimeouts.ClientEnvelopeTimeout = TimeSpan.Parse(value, CultureInfo.InvariantCulture);
                return true;
            }

            if (name == "clientBodyTimeout")
            {
                ConnectionTimeouts.ClientBodyTimeout = TimeSpan.Parse(value, CultureInfo.InvariantCulture);
                return true;
            }

            if (name == "sendTimeout")
            {
                ConnectionTimeouts.SendTimeout = TimeSpan.Parse(value, CultureInfo.InvariantCulture);
                return true;
            }

            return base.OnDeserializeUnrecognizedAttribute(name, value);
        }

        protected override bool OnDeserializeUnrecognizedElement(string elementName, XmlReader reader)
        {
            // A debugDropDirectory element is accepted, and this class does not use its content.
            if (elementName == "debugDropDirectory")
            {
                return true;
            }
            return base.OnDeserializeUnrecognizedElement(elementName, reader);
        }

        /// <summary>
        /// Returns whatever the manager yields for the section name; what happens when the section
        /// is missing depends on the manager.
        /// </summary>
        public static ProxyConfigurationSection Open([NotNull] IConfigurationManager configurationManager)
        {
            if (configurationManager == null)
                throw new ArgumentNullException(nameof(configurationManager));

            return configurationManager.GetSection<ProxyConfigurationSection>(ConfigurationSectionName);
        }

        public static ProxyConfigurationSection Create([NotNull] IConfigurationManager manager)
        {
            if (manager == null)
                throw new ArgumentNullException(nameof(manager));

            // The new section holds only defaults and is registered under the same name that Open
            // reads.
            ProxyConfigurationSection section = new ProxyConfigurationSection();
            manager.CreateSection(ConfigurationSectionName, section);
            return section;
        }

        [ConfigurationProperty("processingInstructions")]
        public ProcessingInstructionConfigurationElementCollection ProcessingInstructions =>
            (ProcessingInstructionConfigurationElementCollection)base["processingInstructions"];

        [ConfigurationProperty("smtpCapabilities")]
        public SmtpCapabilityConfigurationElement SmtpCapabilities => (SmtpCapabilityConfigurationElement)base["smtpCapabilities"];

        /// <summary>
        /// Defaults to true when the attribute is absent.
        /// </summary>
        [ConfigurationProperty("isMimepartPromotionEnabled", DefaultValue = true)]
        public bool IsMimepartPromotionEnabled
        {
            get => (bool)base["isMimepartPromotionEnabled"];
            set => base["isMimepartPromotionEnabled"] = value;
        }
    }
}
