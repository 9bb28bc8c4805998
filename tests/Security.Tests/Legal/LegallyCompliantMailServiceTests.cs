/*
 * Tests LegallyCompliantMailService against a configuration mapped to a fresh temporary path and a
 * ServerReplicationService that must never reach a database. Replicated domain lists are
 * serialized into transportable artefacts and pushed through ProcessArtifacts. The test then
 * checks the service's answers and the stored configuration section. xUnit builds a new class
 * instance for each test, so every test gets its own configuration path and its own diagnostics
 * service.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using Brarebex.Configuration;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Legal;
using Brarebex.EvdaDor.Replication;
using Security.Tests.Diagnostics;
using Xunit;

namespace Security.Tests.Legal
{
    /// <summary>
    /// The legally compliant mail service tells De-Mail and E-Postbrief addresses; De-Mail domains and the domains
    /// allowed to ask for a confirmation of retrieve come by replication and are kept in its configuration section.
    /// </summary>
    public class LegallyCompliantMailServiceTests
    {
        /// <summary>
        /// The environment is shared by all tests of the class; only its ConfigurationManager is
        /// used here.
        /// </summary>
        private static readonly DiagnosticsTestEnvironment TestEnvironment = new DiagnosticsTestEnvironment(string.Empty);

        private readonly MappedConfigurationManager _Manager = new MappedConfigurationManager
        {
            Configuration = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config") }, ConfigurationUserLevel.None)
        };

        private readonly DiagnosticsService _Diagnostics = new DiagnosticsService(TestEnvironment.ConfigurationManager);

        /// <summary>
        /// The lazy database throws if it is ever evaluated, so the artefacts processed in these
        /// tests have to be handled without SQL Server.
        /// </summary>
        private ServerReplicationService CreateServer() =>
            new ServerReplicationService(new Lazy<IDatabaseService>(() => throw new InvalidOperationException("No SQL Server is configured.")),
                                         new UncheckedDatabaseMonitor(), _Diagnostics, new IssueService(TestEnvironment.ConfigurationManager));

        /// <summary>
        /// Wraps one artefact in the transport form: it is serialized for the "intranet" target,
        /// decoded from UTF-8 into Data, and given a fresh Id.
        /// </summary>
        private static void Process(ServerReplicationService server, ReplicationArtifact artifact) =>
            server.ProcessArtifacts(new[]
            {
                new TransportableArtefact
                {
                    Id = Guid.NewGuid(),
                    Data = Encoding.UTF8.GetString(new SerializedArtefact(artifact, new[] { "intranet" }, ReplicationService.CreateSerializer()).Artefact)
                }
            });

        [Fact]
        public void DeMailAndEpostAddressesAreToldAndReplicatedDomainsAreTrustedAndStored()
        {
            ServerReplicationService server = CreateServer();
            var service = new LegallyCompliantMailService(_Manager, server, _Diagnostics);

            // Built-in De-Mail domains match below their last two labels; E-Postbrief by its fixed pattern.
            Assert.True(service.IsDeMailAddressOrDomain("max@mail.de-mail.de"));
            Assert.True(service.IsEpostAddressOrDomain("max@brief.e-post.de"));
            // An unknown domain is not compliant until replication adds it.
            Assert.False(service.IsCompliantAddressOrDomain("max@partner-demail.example"));
            Assert.False(service.IsConfirmationOfRetrieveAvailable);

            // The first artefact adds a domain to the known ones. The second allows one domain to
            // request confirmation of retrieve, and that turns IsConfirmationOfRetrieveAvailable
            // on.
            Process(server, new AvailableDeMailDomainsReplicationArtifact(new[] { "partner-demail.example" }));
            Process(server, new DeMailDomainsAllowedToUseConfirmationOfRetrieveReplicationArtifact(new[] { "de-mail.de" }));

            Assert.True(service.IsCompliantAddressOrDomain("max@partner-demail.example"));
            Assert.True(service.IsConfirmationOfRetrieveAvailable);
            LegallyCompliantMailServiceConfigurationSection section = LegallyCompliantMailServiceConfigurationSection.Open(_Manager);
            // The section holds the three built-in domains plus the replicated one, sorted by name
            // for the comparison. Replication added to the stored list rather than replacing it.
            Assert.Equal(new[] { "de-mail.de", "fp-demail.de", "mc-demail.de", "partner-demail.example" }, section.DeMailDomains.Select(d => d.Name).OrderBy(n => n));
            Assert.Equal("de-mail.de", section.DomainsAllowedForConfirmationOfRetrieve.Single().Name);
        }

        [Fact]
        public void NothingIsCompliantWhileTheServiceIsTurnedOff()
        {
            // The section is created and switched off before the service is built, so the service
            // starts out disabled.
            LegallyCompliantMailServiceConfigurationSection.Create(_Manager).IsEnabled = false;
            var service = new LegallyCompliantMailService(_Manager, CreateServer(), _Diagnostics);

            // Domains are still configured, yet even built-in domains are refused while the
            // service is disabled.
            Assert.True(service.AreCompliantDomainsConfigured);
            Assert.False(service.IsCompliantAddressOrDomain("max@de-mail.de"));
            Assert.False(service.IsCompliantAddressOrDomain("max@brief.e-post.de"));
        }
    }
}
