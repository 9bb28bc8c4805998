/*
 * Feeds content filter artefacts straight into ServerReplicationService.ProcessArtifacts, without
 * WCF. It reads the outcome from a ContentFilterConfiguration subclass built over that service and
 * over a configuration file that did not exist before. The three steps build on each other and run
 * in order. First a replicated set replaces the role's own, then an update whose entry names no
 * action is turned away, and last the actions are split into SMTP and Web Portal lists.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Brarebex.Configuration;
using Brarebex.EvdaDor;
using Brarebex.EvdaDor.Configuration;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.MailValidation;
using Brarebex.EvdaDor.Replication;
using Security.Tests.Diagnostics;
using Security.Tests.SqlServer;
using Xunit;
using Trace = InfiniTec.Diagnostics.Trace;

namespace Security.Tests.Replication
{
    /// <summary>
    /// Replicated content filter sets and actions reach the content filter configuration of a server role and
    /// replace its own.
    /// </summary>
    // WCF under Mono leaves ambient transactions on its threads: these run apart from the database tests.
    [Collection(SqlServerCollection.Name)]
    public class ContentFilterReplicationTests
    {
        /// <summary>
        /// Created once and shared by every test of the class.
        /// </summary>
        private static readonly DiagnosticsTestEnvironment TestEnvironment = new DiagnosticsTestEnvironment(string.Empty);

        // The configuration as a role holds it; the portal's content filter service derives from it the same way.
        private sealed class RoleContentFilterConfiguration : ContentFilterConfiguration
        {
            public RoleContentFilterConfiguration(IConfigurationManager manager, IReplicationService replicationService) : base(manager, replicationService) { }
            /// <summary>
            /// Counts the calls to PostConfigurationUpdate, which show how many replicated updates
            /// were taken over.
            /// </summary>
            public int Updates;
            /// <summary>
            /// Exposes the protected configuration section so the test can read the prefixes and
            /// the actions.
            /// </summary>
            public ContentFilterConfigurationSection Section => Configuration;
            protected override void PostConfigurationUpdate() => Updates++;
        }

        /// <summary>
        /// The artefact's JSON is written with the replication service's own serializer, so
        /// ProcessArtifacts reads it as it would read one a partner sent.
        /// </summary>
        private static TransportableArtefact Transportable(ReplicationArtifact artifact) => new TransportableArtefact
        {
            Id = Guid.NewGuid(),
            Data = Encoding.UTF8.GetString(new SerializedArtefact(artifact, new[] { "gw1" }, ReplicationService.CreateSerializer()).Artefact)
        };

        /// <summary>
        /// One entry blocking *.exe with the same action for trusted and untrusted mails; passing
        /// null as the action makes the invalid update.
        /// </summary>
        private static ContentFilterSet Set(string name, string actionOnTrustedMails) => new ContentFilterSet
        {
            Name = name, MaxMailSize = 1000,
            FilterEntries = { new ContentFilterEntry { FileNamePattern = "*.exe", ActionOnTrustedMails = actionOnTrustedMails, ActionOnUntrustedMails = actionOnTrustedMails } }
        };

        [Fact]
        public void ReplicatedContentFiltersReplaceTheRolesOwn()
        {
            // The Lazy database throws only when it is read, and processing content filter
            // artefacts never reads it.
            var server = new ServerReplicationService(new Lazy<IDatabaseService>(() => throw new InvalidOperationException("No SQL Server is configured.")),
                                                      new UncheckedDatabaseMonitor(), new DiagnosticsService(TestEnvironment.ConfigurationManager), new IssueService(TestEnvironment.ConfigurationManager));
            // A new GUID file name under the temp folder means no settings from an earlier run can
            // be read.
            var manager = new MappedConfigurationManager
            {
                Configuration = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config") },
                                                                                ConfigurationUserLevel.None)
            };
            var configuration = new RoleContentFilterConfiguration(manager, server);

            // The two strings become the prefixes for inbound and outbound mails.
            server.ProcessArtifacts(new[] { Transportable(new ContentFilterConfigurationReplicationArtefact(new[] { Set("Strict", "Reject") }, "[filtered]", "[out]")) });

            var set = Assert.Single(configuration);
            Assert.Equal("Strict", set.Name);
            Assert.Equal(1000, set.MaxMailSize);
            Assert.Equal("Reject", Assert.Single(set.FilterEntries).ActionOnTrustedMails);
            Assert.Equal("[filtered]", configuration.Section.MessagePrefixes.InboundMails);
            // What the enumeration hands out is a copy.
            set.Name = "Changed";
            // The stored set still carries the old name after the change made through the
            // enumeration.
            Assert.Equal("Strict", configuration.Single().Name);

            // An update with an entry that names no action at all is acknowledged but not taken over.
            server.ProcessArtifacts(new[] { Transportable(new ContentFilterConfigurationReplicationArtefact(new[] { Set("Open", null) }, "", "")) });
            Assert.Equal("Strict", configuration.Single().Name);
            // The count stays at one: only the first update reached PostConfigurationUpdate.
            Assert.Equal(1, configuration.Updates);

            // Actions are sorted into the SMTP and the Web Portal actions.
            server.ProcessArtifacts(new[]
            {
                Transportable(new ContentFilterActionConfigurationReplicationArtefact(new ContentFilterAction[]
                {
                    new SmtpContentFilterAction { Name = "Reject", ActionType = SmtpContentFilterActionType.Reject },
                    new WebPortalContentFilterAction { Name = "Refuse upload", ActionType = WebPortalContentFilterActionType.Reject }
                }))
            });
            // The SMTP action lands only in the SMTP list, and the Web Portal action only in its
            // own list.
            Assert.Equal(SmtpContentFilterActionType.Reject, Assert.Single(configuration.Section.Actions.SmtpContentFilterActions).ActionType);
            Assert.Equal("Refuse upload", Assert.Single(configuration.Section.Actions.WebPortalContentFilterActions).Name);
        }
    }
}
