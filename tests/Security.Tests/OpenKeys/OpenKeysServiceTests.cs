using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Brarebex.Configuration;
using Brarebex.EvdaDor.AntiSpam;
using Brarebex.EvdaDor.Cryptography;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Licencing;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Security.Cryptography;
using Brarebex.EvdaDor.Text;
using Brarebex.Net;
using Security.Tests.Cryptography;
using Security.Tests.Diagnostics;
using Xunit;

namespace Security.Tests.OpenKeys
{
    /// <summary>
    /// The gateway role's OpenKeys service gets the directory's URLs replicated from the intranet role and looks up
    /// and publishes certificates at the OpenKeys stand-in on 127.0.0.1.
    /// </summary>
    public class OpenKeysServiceTests : IClassFixture<OpenKeysFixture>
    {
        /// <summary>
        /// The gateway role's service; the administrative notification (a mail rendered from a template) is recorded
        /// here instead of being sent.
        /// </summary>
        private sealed class GatewayRoleOpenKeysService : OpenKeysGatewayRoleService
        {
            /// <summary>
            /// The template and mail-configuration factories throw when evaluated, so a test fails
            /// at once if the service reaches for them; the override below never does.
            /// </summary>
            public GatewayRoleOpenKeysService(IConfigurationManager manager, IReplicationService replicationService, IDiagnosticsService diagnostics)
                : base(manager, replicationService, new LicenseService(diagnostics, manager), diagnostics,
                       new Lazy<ITemplateService>(() => throw new InvalidOperationException("No templates here.")),
                       new Lazy<IUserNotificationConfiguration>(() => throw new InvalidOperationException("No mail here.")))
            {
            }

            /// <summary>
            /// One entry per notification call, each holding the thumbprint, HTTP status and
            /// OpenKeys error code of every failed request in that call.
            /// </summary>
            public readonly List<IReadOnlyList<(string Thumbprint, HttpStatusCode Status, OpenKeysPublishCertificateErrorCode? Code)>> Notifications =
                new List<IReadOnlyList<(string, HttpStatusCode, OpenKeysPublishCertificateErrorCode?)>>();

            protected override void SendAdministrativeNotification(IEnumerable<FailedCertificatePublishRequest> failedRequests)
            {
                // ToList copies the tuples at call time; the code is null for a failure that
                // carries no OpenKeys error.
                Notifications.Add(failedRequests.Select(r => (r.Certificate.Thumbprint, r.HttpStatusCode, r.OpenKeysError?.Code)).ToList());
            }
        }

        /// <summary>
        /// One environment for the whole class; each test still gets its own configuration manager
        /// below.
        /// </summary>
        private static readonly DiagnosticsTestEnvironment TestEnvironment = new DiagnosticsTestEnvironment(string.Empty);

        private readonly OpenKeysFixture _OpenKeys;
        private readonly GatewayRoleOpenKeysService _Service;

        public OpenKeysServiceTests(OpenKeysFixture openKeys)
        {
            _OpenKeys = openKeys;
            var diagnostics = new DiagnosticsService(TestEnvironment.ConfigurationManager);
            // The database factory throws, so processing the configuration artefact must work
            // without SQL Server.
            var server = new ServerReplicationService(new Lazy<IDatabaseService>(() => throw new InvalidOperationException("No SQL Server is configured.")),
                                                      new UncheckedDatabaseMonitor(), diagnostics, new IssueService(TestEnvironment.ConfigurationManager));
            // A GUID-named config file under the temp folder gives every test an empty
            // configuration of its own.
            var manager = new MappedConfigurationManager
            {
                Configuration = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(
                    new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config") }, ConfigurationUserLevel.None)
            };
            _Service = new GatewayRoleOpenKeysService(manager, server, diagnostics);

            // The intranet role replicates the OpenKeys URLs; here they name the stand-in.
            var configuration = new OpenKeysConfigurationReplicationArtifact(true, openKeys.BaseUrl + "api/certificate/{0}/{1}/", openKeys.BaseUrl + "api/certificate/publish");
            // The artefact is serialized with the replication serializer, tagged with the intranet
            // role and handed in as UTF-8 text, the form it has after transport.
            server.ProcessArtifacts(new[]
            {
                new TransportableArtefact
                {
                    Id = Guid.NewGuid(),
                    Data = Encoding.UTF8.GetString(new SerializedArtefact(configuration, new[] { "intranet" }, ReplicationService.CreateSerializer()).Artefact)
                }
            });
        }

        [Fact]
        public async Task RecipientCertificateIsLookedUpAndAPublishedOneIsFoundAfterwards()
        {
            // The fixture's certificate is the only one held for Recipient, so exactly one is
            // expected and compared by thumbprint.
            X509Certificate2 found = Assert.Single(await _Service.GetCertificatesAsync(EmailAddress.Parse(OpenKeysFixture.Recipient), CancellationToken.None));
            Assert.Equal(_OpenKeys.RecipientCertificate.Thumbprint, found.Thumbprint);

            // An address the directory holds nothing for is answered with Not Found: no certificates.
            EmailAddress alice = EmailAddress.Parse("alice@example.org");
            Assert.Empty(await _Service.GetCertificatesAsync(alice, CancellationToken.None));

            X509Certificate2 certificate = TestCertificates.CreateMailCertificate("CN=Alice Example", X509KeyUsageFlags.KeyEncipherment, alice.ToString());
            await _Service.PublishCertificatesAsync(new[] { certificate }, true, CancellationToken.None);

            // No notification was raised, so the publication succeeded; the same address now
            // yields exactly the published certificate.
            Assert.Empty(_Service.Notifications);
            Assert.Equal(certificate.Thumbprint, Assert.Single(await _Service.GetCertificatesAsync(alice, CancellationToken.None)).Thumbprint);
        }

        [Fact]
        public async Task RejectedPublicationsReachTheAdministratorInOneNotificationWithOpenKeysReasons()
        {
            X509Certificate2 signingOnly = TestCertificates.CreateMailCertificate("CN=Carol Example", X509KeyUsageFlags.DigitalSignature, "carol@example.org");
            X509Certificate2 ca = TestCertificates.CreateCa();

            await _Service.PublishCertificatesAsync(new[] { _OpenKeys.RecipientCertificate, signingOnly, ca }, false, CancellationToken.None);

            // Assert.Single proves that all three failures arrive in one notification call, not in
            // one call per certificate.
            var failures = Assert.Single(_Service.Notifications);
            // The expected order is the order of the published array; every refusal comes back as
            // 400 Bad Request with its own OpenKeys code.
            Assert.Equal(new (string, HttpStatusCode, OpenKeysPublishCertificateErrorCode?)[]
                         {
                             (_OpenKeys.RecipientCertificate.Thumbprint, HttpStatusCode.BadRequest, OpenKeysPublishCertificateErrorCode.Conflict),
                             (signingOnly.Thumbprint, HttpStatusCode.BadRequest, OpenKeysPublishCertificateErrorCode.UnsuitableForEncryption),
                             (ca.Thumbprint, HttpStatusCode.BadRequest, OpenKeysPublishCertificateErrorCode.NotAnEndCertificate)
                         },
                         failures);
        }
    }
}
