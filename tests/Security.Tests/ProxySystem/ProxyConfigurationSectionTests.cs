/*
 * Checks how the proxy configuration section maps XML to typed settings: explicit attributes and
 * child elements, defaults for anything absent, and attributes that older files place directly on
 * the section element instead of in child elements. Each test writes a throwaway .config file that
 * declares the section type, opens it through a mapped configuration manager and reads the section
 * through ProxyConfigurationSection.Open. The file is deleted before any assertion runs.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using Brarebex.Configuration;
using Brarebex.EvdaDor.ProxySystem;
using Xunit;

namespace Security.Tests.ProxySystem
{
    public class ProxyConfigurationSectionTests
    {
        // Writes a .config file declaring the section, opens it and reads the section through the product's Open.
        private static ProxyConfigurationSection Load(string section)
        {
            // A GUID file name keeps tests that run at the same time from sharing or overwriting
            // each other's file.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
            // The caller's XML goes after configSections, because System.Configuration requires
            // configSections to be the first child of configuration.
            File.WriteAllText(path,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <configSections>\n" +
                "    <section name=\"brarebex.evdador.proxyconfiguration\" type=\"Brarebex.EvdaDor.ProxySystem.ProxyConfigurationSection, Brarebex.EvdaDor\" />\n" +
                "  </configSections>\n  " + section + "\n</configuration>\n");
            try
            {
                var map = new ExeConfigurationFileMap { ExeConfigFilename = path };
                var manager = new MappedConfigurationManager { Configuration = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None) };
                // The finally block deletes the file as soon as Open returns, so the assertions
                // that follow rely on the section keeping its values after the file is gone.
                return ProxyConfigurationSection.Open(manager);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ValuesAreReadFromTheConfigurationFile()
        {
            // Each child element sets only some of its attributes. Those left out, such as
            // clientBodyTimeout and the outbound flags, must still come from defaults while their
            // siblings are read from the file.
            ProxyConfigurationSection section = Load(
                "<brarebex.evdador.proxyconfiguration hostDomain=\"mx.example.org\" addReceivedHeaderToInboundEmails=\"false\" isMimepartPromotionEnabled=\"false\">" +
                "<connectionTimeouts clientEnvelopeTimeout=\"00:02:00\" sendTimeout=\"00:20:00\" />" +
                "<smtpServicePointConfiguration maxActiveConnectionsPerEndPoint=\"12\" maxConnectionIdleTime=\"00:01:00\" maximumMailsPerSession=\"50\" isProxyTunnelEnabled=\"true\" />" +
                "<encodingOptions defaultEncodingForNonAsciiMails=\"iso-8859-1\" />" +
                "<smtpLogging isEnabledForInboundMails=\"true\" path=\"/var/log/smtp\" />" +
                "<headerRemovalRules><add headerName=\"X-Internal\" /><add headerName=\"X-Origin\" /></headerRemovalRules>" +
                "<xClientSupport><add host=\"postfix.example.org\" /></xClientSupport>" +
                "</brarebex.evdador.proxyconfiguration>");

            Assert.Equal("mx.example.org", section.HostDomain);
            Assert.False(section.AddReceivedHeaderToInboundEmails);
            // The XML does not set this flag, so it keeps its default of true even though the
            // inbound flag beside it is set to false.
            Assert.True(section.AddReceivedHeaderToOutboundEmails);
            Assert.False(section.IsMimepartPromotionEnabled);
            Assert.Equal(TimeSpan.FromMinutes(2), section.ConnectionTimeouts.ClientEnvelopeTimeout);
            // clientBodyTimeout is absent, so its three-minute default applies while the envelope
            // and send timeouts are read from the same element.
            Assert.Equal(TimeSpan.FromMinutes(3), section.ConnectionTimeouts.ClientBodyTimeout);
            Assert.Equal(TimeSpan.FromMinutes(20), section.ConnectionTimeouts.SendTimeout);
            Assert.Equal(12, section.SmtpServicePointConfiguration.MaxActiveConnectionsPerEndPoint);
            Assert.Equal(TimeSpan.FromMinutes(1), section.SmtpServicePointConfiguration.MaxConnectionIdleTime);
            Assert.Equal(50, section.SmtpServicePointConfiguration.MaximumMailsPerSession);
            Assert.True(section.SmtpServicePointConfiguration.IsProxyTunnelEnabled);
            Assert.Equal("iso-8859-1", section.EncodingOptions.DefaultEncodingForNonAsciiMails);
            Assert.True(section.SmtpLogging.IsEnabledForInboundMails);
            Assert.False(section.SmtpLogging.IsEnabledForOutboundMails);
            Assert.Equal("/var/log/smtp", section.SmtpLogging.Path);
            // Collection items come back in the order they appear in the file.
            Assert.Equal(new[] { "X-Internal", "X-Origin" }, section.HeaderRemovalRules.Cast<HeaderRemovalRuleConfigurationElement>().Select(r => r.HeaderName));
            Assert.Equal("postfix.example.org", section.XClientSettings.Cast<XClientSettingConfigurationElement>().Single().Host);
        }

        [Fact]
        public void AbsentAttributesGiveTheirDefaults()
        {
            // The element is empty, so every value asserted below is the section's default.
            ProxyConfigurationSection section = Load("<brarebex.evdador.proxyconfiguration />");

            Assert.True(section.AddReceivedHeaderToInboundEmails);
            Assert.True(section.IsMimepartPromotionEnabled);
            // The raw attribute is empty while HostDomain is not, so the property supplies a value
            // of its own when none is configured.
            Assert.True(string.IsNullOrEmpty(section.RawHostDomain));
            Assert.False(string.IsNullOrEmpty(section.HostDomain));
            Assert.Equal(TimeSpan.FromMinutes(5), section.ConnectionTimeouts.ClientEnvelopeTimeout);
            Assert.Equal(TimeSpan.FromMinutes(10), section.ConnectionTimeouts.SendTimeout);
            Assert.Equal(5, section.SmtpServicePointConfiguration.MaxActiveConnectionsPerEndPoint);
            Assert.Equal(TimeSpan.FromSeconds(30), section.SmtpServicePointConfiguration.MaxConnectionIdleTime);
            Assert.True(section.SmtpServicePointConfiguration.IsServicePointRecyclingEnabled);
            // MaximumMailsPerSession is nullable: when the attribute is absent it has no value
            // rather than a number.
            Assert.Null(section.SmtpServicePointConfiguration.MaximumMailsPerSession);
            Assert.Equal(TimeSpan.FromMinutes(10), section.SmtpServicePointConfiguration.SslProtocolCacheDuration);
            Assert.Equal(443, section.SmtpServicePointConfiguration.ProxyTunnelPort);
            Assert.Equal("utf-8", section.EncodingOptions.DefaultEncodingForNonAsciiMails);
            Assert.False(section.SmtpLogging.IsEnabledForInboundMails);
            Assert.Empty(section.HeaderRemovalRules);
        }

        [Fact]
        public void SettingsOlderFilesKeptOnTheSectionItselfStillLoad()
        {
            // These attributes sit on the section element itself rather than in connectionTimeouts
            // or encodingOptions, yet they must be read back through the child properties.
            // minimumNumberOfConcurrentSessions is asserted on nothing and only has to load
            // without an error.
            ProxyConfigurationSection section = Load(
                "<brarebex.evdador.proxyconfiguration minimumNumberOfConcurrentSessions=\"4\" defaultEncodingForNonAsciiMails=\"windows-1252\"" +
                " clientEnvelopeTimeout=\"00:07:00\" clientBodyTimeout=\"00:04:00\" sendTimeout=\"00:15:00\" />");

            Assert.Equal("windows-1252", section.EncodingOptions.DefaultEncodingForNonAsciiMails);
            Assert.Equal(TimeSpan.FromMinutes(7), section.ConnectionTimeouts.ClientEnvelopeTimeout);
            Assert.Equal(TimeSpan.FromMinutes(4), section.ConnectionTimeouts.ClientBodyTimeout);
            Assert.Equal(TimeSpan.FromMinutes(15), section.ConnectionTimeouts.SendTimeout);
        }
    }
}
