/*
 * Converts receive connectors, send connectors and dispatchers from the proxy section into console
 * models and back, checking the mapped values in both directions. Sections are built by writing
 * XML to a temporary file and opening it. Certificates are resolved through a recording lookup
 * that knows a single generated certificate. The checks cover values the conversion normalizes,
 * such as thumbprint case and POP3 authentication, as well as refused input.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Brarebex.Net;
using Brarebex.EvdaDor.MailRouting;
using Brarebex.EvdaDor.ProxySystem;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.WebServices;
using Brarebex.EvdaDor.WebServices.Proxy;
using Security.Tests.Cryptography;
using Xunit;
using WebServiceReceiveConnector = Brarebex.EvdaDor.WebServices.ReceiveConnector;

namespace Security.Tests.ConnectorConversion
{
    /// <summary>
    /// ConnectorConverter between the connectors of the proxy configuration file and the web models of the management console.
    /// </summary>
    public class ConnectorConverterTests
    {
        /// <summary>
        /// Generated once for the class; its Thumbprint is the only one CertificateLookup resolves.
        /// </summary>
        private static readonly X509Certificate2 TlsCertificate = TestCertificates.CreateMailCertificate("CN=mx.example.org, O=Security Tests", null);

        /// <summary>Holds the one TLS certificate and records the stores it is looked up in.</summary>
        private sealed class CertificateLookup : ICertificateService
        {
            public readonly List<(CertificateStoreId, CertificateStoreLocations)> Lookups = new List<(CertificateStoreId, CertificateStoreLocations)>();

            public X509Certificate2 FindX509CertificateByThumbprint(string certificateThumbprint, CertificateStoreId storeId, string certificatePin = null, CertificateStoreLocations locations = CertificateStoreLocations.All)
            {
                // Each lookup is recorded with its store and locations, so a test can check where
                // the converter searched and how often.
                Lookups.Add((storeId, locations));
                // Matches ignoring case, so a lowercase thumbprint from the file still finds the
                // certificate; any other thumbprint gives null.
                return string.Equals(certificateThumbprint, TlsCertificate.Thumbprint, StringComparison.OrdinalIgnoreCase) ? TlsCertificate : null;
            }

            /// <summary>
            /// Subscriptions are ignored and the members below throw NotSupportedException. A
            /// conversion that used anything but the thumbprint lookup would therefore fail the
            /// test.
            /// </summary>
            public event EventHandler<CertificateCollectionEventArgs> CertificatesAdded { add { } remove { } }
            public event EventHandler<PgpKeyCollectionEventArgs> PgpKeysAdded { add { } remove { } }
            public event EventHandler<PgpKeyCollectionEventArgs> PgpKeysChanged { add { } remove { } }
            public event EventHandler<CertificateThumbprintCollectionEventArgs> CertificatesOrPgpKeysRemoved { add { } remove { } }
            public IEnumerable<CertificateData> Find(CertificateFilter filter) => throw new NotSupportedException();
            public IPgpKey FindPgpKeyByFootPrint(string thumbprint, CertificateStoreId storeId) => throw new NotSupportedException();
            public X509Certificate2 GetQuarantinedCertificate(string thumbprint) => throw new NotSupportedException();
            public IPgpKey GetQuarantinedPgpKey(string footprint) => throw new NotSupportedException();
            public void ImportCertificates(IEnumerable<X509Certificate2> certificates, KeyImportTrust trust) => throw new NotSupportedException();
            public void ImportPgpKeys(IEnumerable<SerializedPgpKey> keys, KeyImportTrust trust) => throw new NotSupportedException();
            public void RemoveCertificates(IEnumerable<string> certificateThumbprints, CertificateStoreLocations storeLocations) => throw new NotSupportedException();
        }

        // Writes a .config file with the proxy section holding the given connectors and reads the section back.
        private static ProxyConfigurationSection Load(string connectors)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
            File.WriteAllText(path,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <configSections>\n" +
                "    <section name=\"brarebex.evdador.proxyconfiguration\" type=\"Brarebex.EvdaDor.ProxySystem.ProxyConfigurationSection, Brarebex.EvdaDor\" />\n" +
                "  </configSections>\n  <brarebex.evdador.proxyconfiguration>" + connectors + "</brarebex.evdador.proxyconfiguration>\n</configuration>\n");
            try
            {
                var map = new ExeConfigurationFileMap { ExeConfigFilename = path };
                return ProxyConfigurationSection.Open(new MappedConfigurationManager { Configuration = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None) });
            }
            finally
            {
                // Deleted in finally, so the temporary file goes even when opening the section
                // fails.
                File.Delete(path);
            }
        }

        [Fact]
        public void ReceiveConnectorsOfTheConfigurationFileConvertToTheWebModelAndBack()
        {
            ProxyConfigurationSection section = Load(
                "<receiveConnectors>" +
                "<smtpReceiveConnector name=\"Inbound\" address=\"127.0.0.1\" port=\"2525\" connectionSecurity=\"OptionalStartTls\" tarpitting=\"Medium\"" +
                " tlsCertificateThumbprint=\"" + TlsCertificate.Thumbprint.ToLowerInvariant() + "\" tlsCertificatePin=\"1234\" maxInvalidRecipients=\"5\" />" +
                "<pop3ReceiveConnector name=\"Mailbox\" hostName=\"pop.example.org\" port=\"995\" connectionSecurity=\"Tls\" downloadInterval=\"00:05:00\"" +
                " recipientAddressResolution=\"FallbackAddress\" associatedInternalMailAddress=\"inbox@example.org\">" +
                "<authentication isEnabled=\"false\" username=\"collector\" /></pop3ReceiveConnector>" +
                "</receiveConnectors>");
            var certificates = new CertificateLookup();

            // Wraps the element with the gateway roles it belongs to. The model is expected to
            // expose them as AssociatedGatewayRoles, and the way back to restore them.
            var scoped = new ScopedConnector<ReceiveConnectorConfigurationElement>(
                section.ReceiveConnectors.Cast<ReceiveConnectorConfigurationElement>().Single(c => c.Name == "Inbound"), new[] { "gateway-1" });
            var smtp = Assert.IsType<SmtpReceiveConnector>(ConnectorConverter.ConvertReceiveConnector(scoped, certificates));
            Assert.Equal(("Inbound", "Inbound", IPAddress.Loopback, 2525, TarpittingLevel.Medium, 5), (smtp.Id, smtp.Name, smtp.Address, smtp.Port, smtp.Tarpitting, smtp.MaxInvalidRecipients));
            // The file holds the thumbprint in lowercase, yet the model reports
            // TlsCertificate.Thumbprint in the form X509Certificate2 gives it, and the PIN 1234 is
            // carried over unchanged.
            Assert.Equal((CertificateLoadResult.Loaded, TlsCertificate.Thumbprint, "1234"), (smtp.TlsCertificate.LoadResult, smtp.TlsCertificate.Thumbprint, smtp.TlsCertificatePin));
            // Key holds the DER-encoded bytes of the certificate that was found.
            Assert.Equal(TlsCertificate.RawData, smtp.TlsCertificate.Key);
            // Without a thumbprint there is no client identity certificate.
            Assert.Equal(CertificateLoadResult.NotFound, smtp.ClientIdentityCertificate.LoadResult);
            Assert.Equal(new[] { "gateway-1" }, smtp.AssociatedGatewayRoles);

            ScopedConnector<ReceiveConnectorConfigurationElement> back = ConnectorConverter.ConvertScopedReceiveConnector(smtp);
            var smtpElement = Assert.IsType<SmtpReceiveConnectorConfigurationElement>(back.Connector);
            // The element built on the way back gets the certificate's Thumbprint, not the
            // lowercase text first read. It also gets ConnectionSecurity OptionalStartTls, which
            // the model checks above never looked at.
            Assert.Equal(("Inbound", IPAddress.Loopback, 2525, ConnectionSecurity.OptionalStartTls, TlsCertificate.Thumbprint, "1234"),
                (smtpElement.Name, smtpElement.Address, smtpElement.Port, smtpElement.ConnectionSecurity, smtpElement.TlsCertificateThumbprint, smtpElement.TlsCertificatePin));
            Assert.Equal(new[] { "gateway-1" }, back.AssociatedGatewayRoles);

            // POP3 always authenticates: a stored "off" comes out as on, and is written back as on.
            var pop3 = Assert.IsType<Pop3ReceiveConnector>(ConnectorConverter.ConvertReceiveConnector(
                section.ReceiveConnectors.Cast<ReceiveConnectorConfigurationElement>().Single(c => c.Name == "Mailbox"), certificates));
            Assert.Equal((true, "collector"), (pop3.Authentication.IsEnabled, pop3.Authentication.Username));
            // downloadInterval "00:05:00" becomes five minutes, and associatedInternalMailAddress
            // becomes the FallbackAddress; this connector was converted from the bare element,
            // without gateway roles.
            Assert.Equal(("pop.example.org", 995, TimeSpan.FromMinutes(5), EmailAddress.Parse("inbox@example.org")), (pop3.HostName, pop3.Port, pop3.DownloadInterval, pop3.FallbackAddress));

            // This overload takes the model alone and gives back the bare element rather than a
            // ScopedConnector.
            var pop3Element = Assert.IsType<Pop3ReceiveConnectorConfigurationElement>(ConnectorConverter.ConvertReceiveConnector(pop3));
            Assert.Equal((true, "collector", Pop3RecipientAddressResolution.FallbackAddress, ConnectionSecurity.Tls),
                (pop3Element.Authentication.IsEnabled, pop3Element.Authentication.Username, pop3Element.RecipientAddressResolution, pop3Element.ConnectionSecurity));
        }

        [Fact]
        public void SendConnectorsOfTheConfigurationFileConvertToTheWebModelAndBack()
        {
            // A new id on each run, so the checks prove that the id is read from the file rather
            // than fixed.
            var telekomId = Guid.NewGuid();
            ProxyConfigurationSection section = Load(
                "<connectors>" +
                "<standardSmtpSendConnector name=\"Outbound\" cost=\"3\" localIPAddressBinding=\"127.0.0.2\">" +
                "<dispatchers><smarthostDispatcher host=\"relay.example.org\" port=\"587\" connectionSecurity=\"MandatoryStartTls\" /><dnsSmtpDispatcher /></dispatchers>" +
                "<namespaces><namespace senderDomainPattern=\"*\" destinationDomainPattern=\"*.example.net\" /></namespaces>" +
                "<headerMatches comparisonMode=\"Any\"><headerMatch headerName=\"X-Route\" value=\"partner\" /></headerMatches>" +
                "</standardSmtpSendConnector>" +
                "<telekomDeMailSendConnector name=\"De-Mail\" id=\"" + telekomId + "\" providerName=\"Telekom\">" +
                "<associatedOwnedDomains><domain name=\"example.de-mail.de\" /></associatedOwnedDomains></telekomDeMailSendConnector>" +
                "</connectors>");
            var certificates = new CertificateLookup();
            var elements = section.SendConnectors.Cast<SendConnectorConfigurationElement>().ToList();

            // elements[0] and elements[1] follow the order of the connectors in the XML.
            var smtp = Assert.IsType<SmtpSendConnector>(ConnectorConverter.ConvertSendConnector(new ScopedConnector<SendConnectorConfigurationElement>(elements[0], new[] { "gateway-1" }), certificates));
            Assert.Equal(("Outbound", 3, IPAddress.Parse("127.0.0.2")), (smtp.Id, smtp.Cost, smtp.LocalIPAddressBinding));
            var smarthost = Assert.IsType<SmarthostDispatcherConfiguration>(smtp.Dispatchers[0]);
            // The file has no authentication element, so the smarthost's authentication reads as
            // disabled.
            Assert.Equal(("relay.example.org", 587, ConnectionSecurity.MandatoryStartTls, false), (smarthost.Smarthost, smarthost.Port, smarthost.ConnectionSecurity, smarthost.Authentication.IsEnabled));
            Assert.IsType<DnsDispatcherConfiguration>(smtp.Dispatchers[1]);
            // A namespace prints as its sender pattern, a colon and its destination pattern, so *
            // and *.example.net give "*:*.example.net".
            Assert.Equal("*:*.example.net", Assert.Single(smtp.Namespaces).ToString());
            Assert.Equal(HeaderMatchComparisonMode.Any, smtp.HeaderMatches.Comparison);
            HeaderMatch match = Assert.Single(smtp.HeaderMatches.Matches);
            Assert.Equal(("X-Route", "partner"), (match.HeaderName, match.Value));

            var smtpElement = Assert.IsType<StandardSmtpSendConnectorConfigurationElement>(ConnectorConverter.ConvertScopedSendConnector(smtp).Connector);
            // The way back keeps both dispatchers, their concrete types and their order: smarthost
            // first, then DNS.
            Assert.Equal(new[] { typeof(SmarthostDispatcherConfigurationElement), typeof(DnsSmtpDispatcherConfigurationElement) }, smtpElement.Dispatchers.Select(d => d.GetType()));
            Assert.Equal("relay.example.org", ((SmarthostDispatcherConfigurationElement)smtpElement.Dispatchers.First()).Host);
            ConnectorNamespaceConfigurationElement connectorNamespace = smtpElement.Namespaces.Single();
            Assert.Equal(("*", "*.example.net"), (connectorNamespace.SenderDomainPattern, connectorNamespace.DestinationDomainPattern));
            Assert.Equal((HeaderMatchComparisonMode.Any, "X-Route"), (smtpElement.HeaderMatches.ComparisonMode, smtpElement.HeaderMatches.Single().HeaderName));

            // The Telekom connector is known to the console by its id, which survives the way back.
            var telekom = Assert.IsType<TelekomDeMailSendConnector>(ConnectorConverter.ConvertSendConnector(elements[1], certificates));
            // For the second connector, the model's Id is the element's Guid as a string and
            // ProfileName comes from providerName. The way back parses the string back to the same
            // Guid.
            Assert.Equal((telekomId.ToString(), "Telekom", "example.de-mail.de"), (telekom.Id, telekom.ProfileName, telekom.AssociatedOwnedDomains.Single()));
            var telekomElement = Assert.IsType<TelekomDeMailSendConnectorConfigurationElement>(ConnectorConverter.ConvertSendConnector(telekom));
            Assert.Equal((telekomId, "example.de-mail.de"), (telekomElement.Id, telekomElement.AssociatedOwnedDomains.Single().Name));
        }

        [Fact]
        public void SmarthostDispatcherConvertsBothWaysWithItsAuthenticationAndClientIdentity()
        {
            var certificates = new CertificateLookup();
            // Built in code rather than read from a file, with authentication on and a client
            // identity thumbprint.
            var element = new SmarthostDispatcherConfigurationElement
            {
                Host = "relay.example.org",
                Port = 465,
                ConnectionSecurity = ConnectionSecurity.Tls,
                TlsCertificateThumbprint = TlsCertificate.Thumbprint,
                Authentication = new NetworkAuthenticationConfigurationElement { IsEnabled = true, Username = "relay-user", Password = "secret" }
            };

            var dispatcher = Assert.IsType<SmarthostDispatcherConfiguration>(ConnectorConverter.ConvertDispatcherConfiguration(element, certificates));
            // The dispatcher's text names the host and port, the user name but not the password,
            // TLS, and the client identity thumbprint.
            Assert.Equal("relay.example.org:465, authentication relay-user, using TLS, client identity " + TlsCertificate.Thumbprint, dispatcher.ToString());
            // Exactly one certificate lookup is expected: the one for the client identity, in the
            // LocalUsers store with Known locations.
            Assert.Equal((CertificateStoreId.LocalUsers, CertificateStoreLocations.Known), Assert.Single(certificates.Lookups));

            // Replaces the credential on the model. The element built from it is expected to carry
            // the new user and password, with authentication on.
            dispatcher.Authentication = new NetworkCredential("other-user", "other");
            var back = Assert.IsType<SmarthostDispatcherConfigurationElement>(ConnectorConverter.ConvertDispatcherConfiguration(dispatcher));
            Assert.Equal(("relay.example.org", 465, ConnectionSecurity.Tls, TlsCertificate.Thumbprint), (back.Host, back.Port, back.ConnectionSecurity, back.TlsCertificateThumbprint));
            Assert.Equal((true, "other-user", "other"), (back.Authentication.IsEnabled, back.Authentication.Username, back.Authentication.Password));
        }

        private sealed class UnknownReceiveConnector : WebServiceReceiveConnector
        {
        }

        public static IEnumerable<object[]> RefusedReceiveConnectors()
        {
            // A name made of only a space counts as missing.
            yield return new object[] { new SmtpReceiveConnector { Name = " ", Port = 25 }, typeof(ArgumentException) };
            // 65536 is one past the largest TCP port, 65535.
            yield return new object[] { new SmtpReceiveConnector { Name = "Inbound", Port = 65536 }, typeof(ArgumentException) };
            // A POP3 connector with only a name and TLS set is expected to be refused as invalid.
            yield return new object[] { new Pop3ReceiveConnector { Name = "Mailbox", ConnectionSecurity = ConnectionSecurity.Tls }, typeof(ArgumentException) };
            // A receive connector type the converter does not know gives NotSupportedException
            // instead.
            yield return new object[] { new UnknownReceiveConnector { Name = "Other" }, typeof(NotSupportedException) };
        }

        [Theory]
        [MemberData(nameof(RefusedReceiveConnectors))]
        public void ReceiveConnectorsWithoutNameOrWithInvalidSettingsOrOfUnknownKindAreRefused(WebServiceReceiveConnector connector, Type exceptionType)
        {
            // Record.Exception gives null when nothing is thrown, and Assert.IsType checks the
            // exact type. A derived exception such as ArgumentOutOfRangeException in the port case
            // would therefore not pass.
            Assert.IsType(exceptionType, Record.Exception(() => ConnectorConverter.ConvertReceiveConnector(connector)));
        }
    }
}
