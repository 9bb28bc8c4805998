/*
 * Exercises PrivateKeyStore on databases of the shared SQL Server fixture. Certificates are
 * announced through the certificate mock's CertificatesAdded event, and the store's choice of
 * active keys is read back. The administrator's choices are recorded by one replication service
 * and then fed through a real ServerReplicationService to a second store on another database. The
 * global ServiceManagement.CurrentRole is switched to Gateway for that test and restored
 * afterwards. The second test checks that a personal key promoted to a domain key answers for
 * another address of the same domain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Brarebex.EvdaDor;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Portal;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.Security.Cryptography;
using Brarebex.EvdaDor.Security.KeyManagement;
using Brarebex.Net;
using Moq;
using Security.Tests.SqlServer;
using Xunit;
using static Security.Tests.KeyStores.KeyStoreTestSupport;

namespace Security.Tests.KeyStores
{
	/// <summary>
	/// The private key store of a gateway role on a portal database: it takes the users'
	/// certificates from the certificate service, chooses the active signing and encryption keys,
	/// and replicates the choices an administrator makes to the other role's key store.
	/// </summary>
	[Collection(SqlServerCollection.Name)]
	public class PrivateKeyStoreTests
	{
		private static readonly EmailAddress Alice = EmailAddress.Parse("alice@example.org");
		private readonly SqlServerFixture _Server;

		public PrivateKeyStoreTests(SqlServerFixture server)
		{
			_Server = server;
		}

		private PrivateKeyStore CreateStore(string databaseName, ICertificateService certificates, IReplicationService replication)
		{
			DatabaseService database = InstallDatabase(_Server, databaseName);
			// Each store works on a database of the name passed in. The configuration and
			// validator come from the shared test support.
			return new PrivateKeyStore(new Lazy<IDatabaseService>(() => database), certificates, replication, NewConfiguration(), AcceptingValidator());
		}

		/// <summary>
		/// Asks about a single address and unwraps its S/MIME signature key, which carries both the
		/// signing and the encryption certificate.
		/// </summary>
		private static async Task<SMimeSignatureKey> SignatureKeyOf(PrivateKeyStore store, EmailAddress address) =>
			(await store.GetSignatureAndEncryptionSettingsAsync(new[] { address }, CancellationToken.None)).Single().SMimeSignatureKey;

		[Fact]
		public Task NewKeyReplacesTheActiveKeyAndAnAdministratorsChoiceReachesTheOtherRole() => OffTheTestThread(NewKeyReplacesTheActiveKeyAndAnAdministratorsChoiceReachesTheOtherRoleAsync);

		private async Task NewKeyReplacesTheActiveKeyAndAnAdministratorsChoiceReachesTheOtherRoleAsync()
		{
			// CurrentRole is static and shared by the whole process, so its previous value is kept
			// here and put back in finally, even if an assert fails.
			EvdaDorRoles role = ServiceManagement.CurrentRole;
			ServiceManagement.CurrentRole = EvdaDorRoles.Gateway;
			try
			{
				var certificates = new List<X509Certificate2>();
				Mock<ICertificateService> certificateService = CertificateService(certificates);
				var replication = new RecordingReplicationService();
				PrivateKeyStore gateway = CreateStore("KeysGateway", certificateService.Object, replication);
				var changes = new List<KeyStoreChangedEventArgs>();
				// Every KeyChanged event is captured so the test can count the events and check
				// their actions.
				gateway.KeyChanged += (sender, e) => changes.Add(e);

				// The first certificate of an address becomes its signing and its encryption key.
				X509Certificate2 first = CreateMailCertificate(Alice.Address, true);
				certificates.Add(first);
				certificateService.Raise(s => s.CertificatesAdded += null, new CertificateCollectionEventArgs(new[] { first }));
				SMimeSignatureKey key = await SignatureKeyOf(gateway, Alice);
				Assert.Equal(first.Thumbprint, key.SignatureCertificate.Thumbprint);
				Assert.Equal(first.Thumbprint, key.EncryptionCertificate.Thumbprint);
				// Exactly one change event follows the first certificate, and its action is Add.
				Assert.Equal(KeyStoreChangeAction.Add, Assert.Single(changes).Action);

				// A new certificate of the address replaces it for both.
				X509Certificate2 second = CreateMailCertificate(Alice.Address, true);
				certificates.Add(second);
				certificateService.Raise(s => s.CertificatesAdded += null, new CertificateCollectionEventArgs(new[] { second }));
				key = await SignatureKeyOf(gateway, Alice);
				Assert.Equal(second.Thumbprint, key.SignatureCertificate.Thumbprint);
				Assert.Equal(second.Thumbprint, key.EncryptionCertificate.Thumbprint);
				// Replacing the key with a newer certificate automatically is not replicated; only
				// the administrator's calls below are.
				Assert.Empty(replication.Replicated);

				// The administrator makes the first one active again; both choices are replicated.
				await gateway.SetActiveSigningKeyAsync(Alice, first.Thumbprint, KeyType.X509);
				await gateway.SetActiveEncryptionKeyAsync(Alice, first.Thumbprint, KeyType.X509);
				key = await SignatureKeyOf(gateway, Alice);
				Assert.Equal(first.Thumbprint, key.SignatureCertificate.Thumbprint);
				Assert.Equal(first.Thumbprint, key.EncryptionCertificate.Thumbprint);
				// The two artefacts are recorded in call order, signing first and encryption
				// second.
				Assert.Equal(new[] { typeof(ActiveSigningKeyChangedReplicationArtefact), typeof(ActiveEncryptionKeyChangedReplicationArtefact) }, replication.Replicated.Select(a => a.GetType()));

				// The other role's key store receives them through its replication service.
				ServerReplicationService otherRole = ReceivingRole();
				// The second store shares the certificate list but uses its own database and the
				// receiving replication service. It can therefore only learn the administrator's
				// choice from the processed artefacts.
				PrivateKeyStore management = CreateStore("KeysManagement", CertificateService(certificates).Object, otherRole);
				List<TransportableArtefact> sent = replication.Replicated.Select(Transportable).ToList();
				// ProcessArtifacts returns the ids it handled. Both sides are sorted, so the check
				// is that every sent id was processed, in whatever order.
				Assert.Equal(sent.Select(a => a.Id).OrderBy(id => id), otherRole.ProcessArtifacts(sent).OrderBy(id => id));

				PrivateMailKeyReference received = Assert.Single((await management.GetKeysForAddressesAsync(new[] { Alice })).Single());
				Assert.Equal(first.Thumbprint, received.Thumbprint);
				Assert.True(received.IsActiveSigningKey);
				Assert.True(received.IsActiveEncryptionKey);
			}
			finally
			{
				ServiceManagement.CurrentRole = role;
			}
		}

		[Fact]
		public Task PromotedPersonalKeyServesTheWholeDomain() => OffTheTestThread(PromotedPersonalKeyServesTheWholeDomainAsync);

		private async Task PromotedPersonalKeyServesTheWholeDomainAsync()
		{
			var certificates = new List<X509Certificate2>();
			Mock<ICertificateService> certificateService = CertificateService(certificates);
			var replication = new RecordingReplicationService();
			PrivateKeyStore store = CreateStore("KeysPromotion", certificateService.Object, replication);
			X509Certificate2 certificate = CreateMailCertificate(Alice.Address, true);
			certificates.Add(certificate);
			certificateService.Raise(s => s.CertificatesAdded += null, new CertificateCollectionEventArgs(new[] { certificate }));
			EmailAddress bob = EmailAddress.Parse("bob@example.org");

			// Bob has no key of his own yet.
			Assert.IsType<SigningAndEncryptionDisabled>((await store.GetEncryptionPreferencesAsync(new[] { bob }, CancellationToken.None)).Single().Settings);

			// An unknown thumbprint is not promoted; Alice's is, and the promotion is replicated.
			Assert.False(await store.TryPromotePersonalToDomainKeyAsync(Alice, "00FF", KeyType.X509));
			Assert.True(await store.TryPromotePersonalToDomainKeyAsync(Alice, certificate.Thumbprint, KeyType.X509));

			// After promotion, an encryption lookup for Bob returns Alice's certificate as the
			// domain's one encryption certificate.
			var settings = Assert.IsType<SMimeSigningAndEncryptionSettings>((await store.GetEncryptionPreferencesAsync(new[] { bob }, CancellationToken.None)).Single().Settings);
			Assert.Equal(certificate.Thumbprint, Assert.Single(settings.EncryptionCertificates).Thumbprint);
			Assert.Equal(certificate.Thumbprint, Assert.Single(await store.GetDomainKeysAsync("example.org")).Thumbprint);
			var promotion = Assert.IsType<PromotePersonalToDomainCertificateReplicationArtifact>(Assert.Single(replication.Replicated));
			// The artefact names the private key store, which is the kind of store this test
			// builds.
			Assert.Equal(KeyStoreId.Private, promotion.KeyStoreId);
		}
	}
}
