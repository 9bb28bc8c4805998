/*
 * Runs the portal's URL whitelist service against a freshly installed portal database, with the
 * curated list download answered in-process. The subclass swaps in an HttpClient over
 * CuratedListHandler and completes Downloaded after the base download finishes; the test awaits it
 * before its first query. Manual entries and per-tenant settings then arrive as serialized
 * replication artifacts through ProcessArtifacts, and the test checks both the service's answers
 * and the rows written to the database.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Portal;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.UrlSafeguard;
using Security.Tests.Diagnostics;
using Security.Tests.SqlServer;
using Xunit;

namespace Security.Tests.UrlSafeguard
{
    /// <summary>
    /// The portal's whitelist service answers from the curated list it downloads and from the tenant's manual list
    /// kept in the portal database (UrlSafeguard.Whitelist, UrlSafeguard.Setting) through replication.
    /// </summary>
    [Collection(SqlServerCollection.Name)]
    public class UrlSafeguardWhitelistServiceTests
    {
        private static readonly DiagnosticsTestEnvironment TestEnvironment = new DiagnosticsTestEnvironment(string.Empty);

        private readonly SqlServerFixture _Fixture;

        public UrlSafeguardWhitelistServiceTests(SqlServerFixture server)
        {
            _Fixture = server;
            // Runs for every test instance because the SQL Server fixture is shared by the whole
            // collection.
            SqlServerFixture.ClearAmbientTransactions();
        }

        /// <summary>Answers the curated list's download (the provider can't be reached from here) with a small list.</summary>
        private sealed class CuratedListHandler : HttpMessageHandler
        {
            /// <summary>
            /// Every request, whatever its URL, gets the same list, one domain per line, one of
            /// them with a non-ASCII letter.
            /// </summary>
            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
                Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("example.org\nbücher.example\n", Encoding.UTF8) });
        }

        /// <summary>The service, telling when its first download has been handled.</summary>
        private sealed class WhitelistService : UrlSafeguardWhitelistService
        {
            public readonly TaskCompletionSource<bool> Downloaded = new TaskCompletionSource<bool>();

            public WhitelistService(IDiagnosticsService diagnostics, IReplicationService replication, IDatabaseService database)
                : base(diagnostics, replication, new Lazy<IDatabaseService>(() => database))
            {
            }

            protected override HttpClient GetHttpClient() => new HttpClient(new CuratedListHandler());

            /// <summary>
            /// Downloaded completes only after the base method returns; if that method throws, the
            /// awaiting test never continues.
            /// </summary>
            protected override async Task DownloadAndParseWhitelistAsync()
            {
                await base.DownloadAndParseWhitelistAsync();
                Downloaded.TrySetResult(true);
            }
        }

        /// <summary>
        /// The artifact is serialized for the intranet target and passed as UTF-8 text, so
        /// ProcessArtifacts deserializes and dispatches it instead of it being handed to a handler
        /// directly.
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
        public async Task CuratedAndManuallyWhitelistedDomainsAreAllowedUntilTheCuratedListIsTurnedOff()
        {
            var diagnostics = new DiagnosticsService(TestEnvironment.ConfigurationManager);
            var database = new DatabaseService(_Fixture.InstallPortalDatabase("UrlSafeguard"), diagnostics);
            var server = new ServerReplicationService(new Lazy<IDatabaseService>(() => throw new InvalidOperationException("No replication store here.")),
                                                      new UncheckedDatabaseMonitor(), diagnostics, new IssueService(TestEnvironment.ConfigurationManager));
            var service = new WhitelistService(diagnostics, server, database);
            await service.Downloaded.Task;

            // The curated list matches a "www." prefix and internationalised names in their ASCII form.
            Assert.True(await service.IsDomainWhitelistedAsync("www.example.org"));
            Assert.True(await service.IsDomainWhitelistedAsync("BÜCHER.example"));
            // Neither curated nor yet added manually.
            Assert.False(await service.IsDomainWhitelistedAsync("partner.example"));

            // After these four operations the manual list holds partner.example and
            // müller.example; gone.example is added and then removed again.
            Process(server, new UrlSafeguardWhitelistEntityReplicationArtifact(0, "partner.example", UrlSafeguardWhitelistEntityReplicationArtifactOperation.Add));
            Process(server, new UrlSafeguardWhitelistEntityReplicationArtifact(0, "gone.example", UrlSafeguardWhitelistEntityReplicationArtifactOperation.Add));
            Process(server, new UrlSafeguardWhitelistEntityReplicationArtifact(0, "gone.example", UrlSafeguardWhitelistEntityReplicationArtifactOperation.Remove));
            Process(server, new UrlSafeguardWhitelistEntityReplicationArtifact(0, "müller.example", UrlSafeguardWhitelistEntityReplicationArtifactOperation.Add));
            // Tenant 7 turns the curated list on and tenant 0 turns it off, so the query below no
            // longer allows example.org, which was only curated.
            Process(server, new UrlSafeguardWhitelistSettingsReplicationArtifact(7, true));
            Process(server, new UrlSafeguardWhitelistSettingsReplicationArtifact(0, false));

            Assert.Equal(new[] { "www.partner.example", "müller.example" },
                         await service.GetWhitelistedDomainsAsync(new[] { "www.partner.example", "gone.example", "example.org", "evil.example", "müller.example" }));
            using (UrlSafeguardDbContext context = database.CreateDbContext<UrlSafeguardDbContext>())
            {
                Assert.Equal(new[] { "müller.example", "partner.example" }, context.UrlSafeguardWhitelistEntries.Select(e => e.Domain).OrderBy(d => d));
                // One settings row per tenant, ordered by tenant id, each holding the value last
                // replicated for it.
                Assert.Equal(new[] { (0, false), (7, true) }, context.Settings.OrderBy(e => e.TenantId).AsEnumerable().Select(e => (e.TenantId, e.UseCuratedWhitelist)));
            }
        }
    }
}
