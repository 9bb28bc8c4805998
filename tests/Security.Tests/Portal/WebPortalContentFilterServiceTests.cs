/*
 * Drives the portal's internal content filter service, created by reflection, through a server
 * replication service that first receives a content filter action configuration as a serialized
 * artefact. A filter set with two entries, each with its own web portal fallback, is then asked
 * for its actions. The SMTP actions the entries name come back, together with the web portal
 * upload actions derived from the fallbacks. The configuration manager is mapped to a new
 * temporary file, so the test starts from empty sections.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using Brarebex.Configuration;
using Brarebex.EvdaDor.Configuration;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.MailValidation;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.ServiceConfiguration;
using Security.Tests.Diagnostics;
using Xunit;

namespace Security.Tests.Portal
{
    /// <summary>
    /// The portal's content filter service picks the actions a filter set names for uploads.
    /// </summary>
    public class WebPortalContentFilterServiceTests
    {
        private static readonly DiagnosticsTestEnvironment TestEnvironment = new DiagnosticsTestEnvironment(string.Empty);

        /// <summary>
        /// Wraps an artifact the way the replication transport carries it: serialized with the
        /// replication serializer together with the name list { gw1 }, turned into a UTF-8 string,
        /// and given a new id so that each artefact is distinct.
        /// </summary>
        private static TransportableArtefact Transportable(ReplicationArtifact artifact) => new TransportableArtefact
        {
            Id = Guid.NewGuid(),
            Data = Encoding.UTF8.GetString(new SerializedArtefact(artifact, new[] { "gw1" }, ReplicationService.CreateSerializer()).Artefact)
        };

        /// <summary>
        /// Every entry gives trusted mails Allow and untrusted mails Reject, and has a single
        /// condition whose file name equals the pattern. Only the fallback differs between entries,
        /// and it decides what happens to an upload through the web portal.
        /// </summary>
        private static ContentFilterEntryConfigurationElement Entry(int index, string pattern, WebPortalContentFilterActionFallback fallback)
        {
            var entry = new ContentFilterEntryConfigurationElement { Index = index, Name = pattern, ActionOnTrustedMails = "Allow", ActionOnUntrustedMails = "Reject", ActionOnWebPortalMailsFallback = fallback };
            entry.Conditions.Add(new ContentFilterEntryConditionConfigurationElement { Index = 0, FileName = pattern });
            return entry;
        }

        [Fact]
        public async System.Threading.Tasks.Task UploadActionsComeFromTheFallbackOfEachEntry()
        {
            var diagnostics = new DiagnosticsService(TestEnvironment.ConfigurationManager);
            // The database lazy throws when it is evaluated, so the artefact processing and action
            // lookup below must get by without SQL Server.
            var server = new ServerReplicationService(new Lazy<IDatabaseService>(() => throw new InvalidOperationException("No SQL Server is configured.")),
                                                      new UncheckedDatabaseMonitor(), diagnostics, new IssueService(TestEnvironment.ConfigurationManager));
            var manager = new MappedConfigurationManager
            {
                Configuration = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config") },
                                                                                ConfigurationUserLevel.None)
            };
            // The service is internal to the portal; the portal's container creates it the same way.
            var type = typeof(global::Portal.Controllers.UploadController).Assembly.GetType("Portal.Code.WebPortalContentFilterService", true);
            // The constructor arguments are passed by position, and manager fills two of the
            // internal constructor's parameters.
            var service = (IContentFilterConfigurationService)Activator.CreateInstance(type, manager, diagnostics, server, new Lazy<IDatabaseService>(() => throw new InvalidOperationException()), manager);

            // Feeds the SMTP actions Reject and Allow to the replication service the filter
            // service was built with. The entries refer to these actions by name.
            server.ProcessArtifacts(new[]
            {
                Transportable(new ContentFilterActionConfigurationReplicationArtefact(new ContentFilterAction[]
                {
                    new SmtpContentFilterAction { Name = "Reject", ActionType = SmtpContentFilterActionType.Reject },
                    new SmtpContentFilterAction { Name = "Allow", ActionType = SmtpContentFilterActionType.Allow }
                }))
            });

            var set = new ContentFilterSetConfigurationElement { Name = "Strict" };
            set.FilterEntries.Add(Entry(0, "*.exe", WebPortalContentFilterActionFallback.DecideByActionForUntrustedMails));
            // Index orders the entries: *.exe falls back to the untrusted-mail action, while *.js
            // blocks outright.
            set.FilterEntries.Add(Entry(1, "*.js", WebPortalContentFilterActionFallback.Block));

            var actions = (await service.GetContentFilterActionsAsync(set)).ToList();

            // Each SMTP action is returned once and in this order, even though both entries name
            // both actions.
            Assert.Equal(new[] { "Allow", "Reject" }, actions.OfType<SmtpContentFilterActionConfigurationElement>().Select(a => a.Name));
            // The untrusted fallback turns the SMTP "Reject" into a refused upload; the blocking entry adds none.
            var upload = Assert.Single(actions.OfType<WebPortalContentFilterActionConfigurationElement>());
            Assert.Equal("Reject", upload.Name);
            Assert.Equal(WebPortalContentFilterActionType.Reject, upload.ActionType);

            // The set as the Outlook add-in gets it: one entry per condition.
            Assert.Equal(new[] { "*.exe", "*.js" }, set.Convert().FilterEntries.Select(e => e.FileNamePattern));
        }
    }
}
