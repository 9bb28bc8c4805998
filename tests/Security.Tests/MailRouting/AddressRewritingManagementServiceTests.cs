/*
 * Tests `AddressRewritingManagementService` against a freshly installed portal database per test.
 * The service is wired to a real `ServerReplicationService` and a mocked
 * `ILegallyCompliantMailService`. Rules are added through `TryAdd`, and persistence is checked by
 * building a second service on the same database with `Start` and reading back from it. The tests
 * cover which rule wins for a given recipient, the mapping from external to internal address,
 * removal, and the refusal of conflicting rules.
 */
using System;
using System.Linq;
using Brarebex.Net;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Legal;
using Brarebex.EvdaDor.MailRouting;
using Brarebex.EvdaDor.Portal;
using Brarebex.EvdaDor.Replication;
using Moq;
using Security.Tests.Diagnostics;
using Security.Tests.SqlServer;
using Xunit;

namespace Security.Tests.MailRouting
{
    /// <summary>
    /// AddressRewritingManagementService on the portal database (the SQL Server stand-in) with the server replication service.
    /// </summary>
    [Collection(SqlServerCollection.Name)]
    public class AddressRewritingManagementServiceTests
    {
        /// <summary>
        /// One environment is shared by all tests in the class. It supplies the
        /// `ConfigurationManager` for every `DiagnosticsService` created here.
        /// </summary>
        private static readonly DiagnosticsTestEnvironment TestEnvironment = new DiagnosticsTestEnvironment(string.Empty);

        private readonly SqlServerFixture _Server;

        /// <summary>
        /// xUnit builds a new instance for each test. Clearing ambient transactions here therefore
        /// runs before every test against the shared server fixture.
        /// </summary>
        public AddressRewritingManagementServiceTests(SqlServerFixture server)
        {
            _Server = server;
            SqlServerFixture.ClearAmbientTransactions();
        }

        /// <summary>No program in the build derives from the abstract service.</summary>
        private sealed class RewritingService : AddressRewritingManagementService
        {
            /// <summary>
            /// Forwards the given dependencies unchanged and adds a `DiagnosticsService` of its
            /// own.
            /// </summary>
            public RewritingService(IDatabaseService database, IDatabaseMonitor monitor, ILegallyCompliantMailService legallyCompliantMail, IReplicationService replication)
                : base(database, monitor, legallyCompliantMail, replication, new DiagnosticsService(TestEnvironment.ConfigurationManager))
            {
            }
        }

        /// <summary>
        /// Every call creates a new monitor, replication service and mock, so only the database is
        /// shared between a service and its restarted copy. `Initialize` must run before the
        /// service is used; the restart checks rely on it to load the stored rules.
        /// </summary>
        private static AddressRewritingManagementService Start(IDatabaseService database)
        {
            var monitor = new UncheckedDatabaseMonitor();
            // The `Lazy` wraps the same database instance that the rewriting service uses, so
            // replication and the service work on one store.
            var replication = new ServerReplicationService(new Lazy<IDatabaseService>(() => database), monitor,
                new DiagnosticsService(TestEnvironment.ConfigurationManager), new IssueService(TestEnvironment.ConfigurationManager));
            var legallyCompliantMail = new Mock<ILegallyCompliantMailService>();
            // The mock answers true for any string ending in the "de-mail.de" suffix, ignoring
            // case, and false otherwise. This is what lets the ForDemail rule match only
            // recipients under that suffix.
            legallyCompliantMail.Setup(l => l.IsDeMailAddressOrDomain(It.IsAny<string>())).Returns((string domain) => domain.EndsWith("de-mail.de", StringComparison.OrdinalIgnoreCase));

            var service = new RewritingService(database, monitor, legallyCompliantMail.Object, replication);
            service.Initialize();
            return service;
        }

        /// <summary>
        /// Only the two addresses, the restriction type and the optional pattern vary between
        /// tests. The remaining constructor arguments are the same for every entry.
        /// </summary>
        private static AddressRewritingEntry Entry(string internalAddress, string externalAddress, RecipientRestrictionType type, string pattern = null) =>
            new AddressRewritingEntry(EmailAddress.Parse(internalAddress), EmailAddress.Parse(externalAddress), type, pattern, null, false,
                InboundMailRewritingBehavior.ReverseRewriteMail, null);

        [Fact]
        public void StoredMappingsRewriteBySpecificityAndAreReadBackAfterARestart()
        {
            IDatabaseService database = new DatabaseService(_Server.InstallPortalDatabase("AddressRewriting"), new DiagnosticsService(TestEnvironment.ConfigurationManager));
            AddressRewritingManagementService service = Start(database);

            // Three rules share one internal address: one for everyone, one for recipients
            // matching the domain pattern, and one for recipients under the mocked suffix.
            AddressRewritingEntry everyone = Entry("alice@intra.example", "info@example.com", RecipientRestrictionType.ForEveryone);
            Assert.Equal(AddressRewritingAddResult.Success, service.TryAdd(everyone));
            Assert.Equal(AddressRewritingAddResult.Success, service.TryAdd(Entry("alice@intra.example", "sales@example.com", RecipientRestrictionType.ForDomain, "*@partner.example")));
            Assert.Equal(AddressRewritingAddResult.Success, service.TryAdd(Entry("alice@intra.example", "alice@example.de-mail.de", RecipientRestrictionType.ForDemail)));

            // A restarted service loads the rules from the database.
            service = Start(database);
            EmailAddress alice = EmailAddress.Parse("alice@intra.example");
            // A partner-domain recipient matches both the domain rule and the everyone rule. The
            // domain rule wins.
            Assert.Equal("sales@example.com", service.GetRewritingEntryOrNull(alice, EmailAddress.Parse("bob@partner.example")).ExternalAddress.Address);
            // A recipient outside the pattern and the suffix falls back to the everyone rule.
            Assert.Equal("info@example.com", service.GetRewritingEntryOrNull(alice, EmailAddress.Parse("carol@other.example")).ExternalAddress.Address);
            Assert.Equal("alice@example.de-mail.de", service.GetRewritingEntryOrNull(alice, EmailAddress.Parse("dave@firm.de-mail.de")).ExternalAddress.Address);
            // An internal address with no rules yields null rather than a default mapping.
            Assert.Null(service.GetRewritingEntryOrNull(EmailAddress.Parse("eve@intra.example"), EmailAddress.Parse("bob@partner.example")));

            // The reverse lookup finds the internal address behind an external address from the
            // rule loaded after the restart.
            Assert.True(service.TryMapExternalAddressToInternalAddress(EmailAddress.Parse("sales@example.com"), out EmailAddress internalAddress));
            Assert.Equal(alice, internalAddress);

            // Another rule through the same external address keeps the way back when the first one is removed.
            Assert.Equal(AddressRewritingAddResult.Success, service.TryAdd(Entry("alice@intra.example", "info@example.com", RecipientRestrictionType.ForDomain, "*@other.example")));
            service.Remove(everyone.Id);
            Assert.True(service.TryMapExternalAddressToInternalAddress(EmailAddress.Parse("info@example.com"), out internalAddress));

            // Removing by internal address drops every remaining rule for it. The fresh service
            // then reads none back, which proves the removals reached the database.
            service.Remove(alice);
            Assert.Empty(Start(database).GetRewritingEntries());
        }

        [Fact]
        public void ConflictingMappingsAreRefused()
        {
            IDatabaseService database = new DatabaseService(_Server.InstallPortalDatabase("AddressRewritingConflicts"), new DiagnosticsService(TestEnvironment.ConfigurationManager));
            AddressRewritingManagementService service = Start(database);

            Assert.Equal(AddressRewritingAddResult.Success, service.TryAdd(Entry("alice@intra.example", "info@example.com", RecipientRestrictionType.ForEveryone)));
            // The same external address for a second internal address is refused.
            Assert.Equal(AddressRewritingAddResult.ExternalAddressIsAlreadyRewritten, service.TryAdd(Entry("bob@intra.example", "info@example.com", RecipientRestrictionType.ForEveryone)));
            // A second everyone rule for an internal address that already has one is refused, even
            // with a new external address.
            Assert.Equal(AddressRewritingAddResult.InternalAddressAlreadyRewritten, service.TryAdd(Entry("alice@intra.example", "office@example.com", RecipientRestrictionType.ForEveryone)));
            // Only the first rule reached the database; the refused attempts stored nothing.
            Assert.Single(Start(database).GetRewritingEntries());
        }
    }
}
