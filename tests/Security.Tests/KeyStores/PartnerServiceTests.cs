/*
 * Runs PartnerService against a real database installed on the shared SQL Server fixture. The
 * certificate, secure data and key lookup services are mocks, and the replication service records
 * what it is given. Each test stores settings through the service, or by direct SQL for the trust
 * values, and announces certificates by raising CertificatesAdded on the mock. It then asks
 * GetCryptographicPreferencesAsync what applies to each recipient, and checks the replication
 * record for which changes were passed on. xUnit runs the members of one collection one after
 * another, so the tests do not overlap on the server.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Portal;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.Security.Cryptography;
using Brarebex.EvdaDor.Security.KeyManagement;
using Brarebex.Net;
using Brarebex.Security.Cryptography.Keys;
using Moq;
using Security.Tests.SqlServer;
using Xunit;
using static Security.Tests.KeyStores.KeyStoreTestSupport;

namespace Security.Tests.KeyStores
{
	/// <summary>
	/// The partner service on a portal database: settings per address, domain and globally, the
	/// domain trust view, the partners' certificates, and what applies to a recipient.
	/// </summary>
	[Collection(SqlServerCollection.Name)]
	public class PartnerServiceTests
	{
		private static readonly EmailAddress Bob = EmailAddress.Parse("bob@partner.example");
		private static readonly EmailAddress Carol = EmailAddress.Parse("carol@partner.example");
		private readonly SqlServerFixture _Server;

		/// <summary>
		/// xUnit passes the single SqlServerFixture of the collection to every test class in it.
		/// </summary>
		public PartnerServiceTests(SqlServerFixture server)
		{
			_Server = server;
		}

		/// <summary>
		/// The secure data service (with the master secret) is not part of these tests: this one
		/// keeps the text as UTF-8.
		/// </summary>
		private static ISecureDataService SecureData()
		{
			// Protect returns the UTF-8 bytes and UnprotectString decodes them while ignoring the
			// password argument, so a stored symmetric password reads back exactly as it was
			// given.
			var secureData = new Mock<ISecureDataService>();
			secureData.Setup(s => s.Protect(It.IsAny<string>())).Returns((string text) => Encoding.UTF8.GetBytes(text));
			secureData.Setup(s => s.UnprotectString(It.IsAny<byte[]>(), It.IsAny<string>())).Returns((byte[] data, string password) => Encoding.UTF8.GetString(data));
			return secureData.Object;
		}

		/// <summary>
		/// The database comes back through the out parameter so that a test can write rows the
		/// service offers no method for. The key lookup mock is strict, so any call to it throws.
		/// The preference queries pass CryptographicKeyLookupBehaviour.Disabled, so that lookup is
		/// expected to go unused.
		/// </summary>
		private PartnerService CreateService(string databaseName, ICertificateService certificates, RecordingReplicationService replication, out DatabaseService database)
		{
			DatabaseService installed = InstallDatabase(_Server, databaseName);
			database = installed;
			return new PartnerService(new Lazy<IDatabaseService>(() => installed), certificates, new Lazy<ICryptographicKeyLookupService>(() => new Mock<ICryptographicKeyLookupService>(MockBehavior.Strict).Object),
									  SecureData(), replication, AcceptingValidator());
		}

		/// <summary>
		/// Every query asks for signing and encryption with the EncryptAndSign operation. The
		/// index-based asserts below rely on the results following the order of the recipients
		/// passed in.
		/// </summary>
		private static async Task<RecipientSignatureSettings[]> PreferencesAsync(PartnerService partners, CryptograhicTechnologies supported, params EmailAddress[] recipients) =>
			(await partners.GetCryptographicPreferencesAsync(recipients, supported, KeyOperation.EncryptAndSign, CryptographicPreference.SigningAndEncryption, CryptographicKeyLookupBehaviour.Disabled, CancellationToken.None)).ToArray();

		[Fact]
		public Task DomainSettingsAndAPartnersCertificateDecideHowARecipientIsSignedAndEncrypted() => OffTheTestThread(DomainSettingsAndAPartnersCertificateDecideHowARecipientIsSignedAndEncryptedAsync);

		private async Task DomainSettingsAndAPartnersCertificateDecideHowARecipientIsSignedAndEncryptedAsync()
		{
			var certificates = new List<X509Certificate2>();
			Mock<ICertificateService> certificateService = CertificateService(certificates);
			var replication = new RecordingReplicationService();
			PartnerService partners = CreateService("Partners", certificateService.Object, replication, out DatabaseService database);

			// The global default only checks recipient capabilities; its update is the first
			// replicated artefact, recorded with an empty address.
			await partners.SetDefaultPartnerSettingsAsync(CryptographicTechnologyPreference.CheckRecipientCapabilities, null, null, null);
			// The wildcard address *@partner.example holds domain-wide settings: S/MIME forced,
			// algorithms pinned, SHA-1, AES-256, OAEP SHA-1 padding and a symmetric password.
			await partners.AddOrUpdatePartnerAsync(new EmailAddress("*", "partner.example"), CryptographicTechnologyPreference.Smime, true, MessageIntegrityCheckAlgorithm.Sha1, EncryptionAlgorithm.Aes256, RsaEncryptionPadding.OaepSha1, null, "pdf-secret");
			// Trust level and gravity are written straight into Partner.DomainTrust with
			// parameters, because the service is only read for them here.
			using (SqlConnection connection = database.CreateConnection())
			using (var command = new SqlCommand("INSERT INTO [Partner].[DomainTrust] ([Domain], [LevelOfTrust], [Gravity]) VALUES (@domain, @levelOfTrust, @gravity)", connection))
			{
				command.Parameters.AddWithValue("@domain", "partner.example");
				command.Parameters.AddWithValue("@levelOfTrust", 3);
				command.Parameters.AddWithValue("@gravity", 7);
				command.ExecuteNonQuery();
			}

			X509Certificate2 bobsCertificate = CreateMailCertificate(Bob.Address, false);
			certificates.Add(bobsCertificate);
			// Bob's certificate goes into the list behind the certificate mock first, and then
			// CertificatesAdded is raised with it.
			certificateService.Raise(s => s.CertificatesAdded += null, new CertificateCollectionEventArgs(new[] { bobsCertificate }));

			// Both technologies are offered here, so the domain's forced S/MIME setting decides
			// which one is used.
			RecipientSignatureSettings[] settings = await PreferencesAsync(partners, CryptograhicTechnologies.Smime | CryptograhicTechnologies.Pgp, Bob, Carol);

			// Bob: S/MIME with his certificate and the domain's algorithms; SHA-1 is raised to SHA-256.
			var bobs = Assert.IsType<SMimeSigningAndEncryptionSettings>(settings[0].Settings);
			Assert.Equal(bobsCertificate.Thumbprint, Assert.Single(bobs.EncryptionCertificates).Thumbprint);
			Assert.Equal(EncryptionAlgorithm.Aes256, bobs.EncryptionAlgorithm);
			Assert.Equal(MessageIntegrityCheckAlgorithm.Sha256, bobs.SignatureAlgorithm);
			Assert.Equal(RsaEncryptionPadding.OaepSha1, bobs.EncryptionPadding);
			Assert.True(bobs.AreAlgorithmsPinned);
			// Carol has no certificate: S/MIME signing only.
			var carols = Assert.IsType<SMimeSigningAndEncryptionSettings>(settings[1].Settings);
			Assert.Equal(Carol, settings[1].Address);
			Assert.False(carols.CanEncrypt);
			// The domain forces S/MIME, so a sender that only knows PGP does neither.
			Assert.IsType<SigningAndEncryptionDisabled>((await PreferencesAsync(partners, CryptograhicTechnologies.Pgp, Bob)).Single().Settings);

			PartnerDomainInfo domain = Assert.Single(await partners.GetSettingsForDomainsAsync());
			Assert.Equal("partner.example", domain.Domain);
			Assert.Equal(CryptographicTechnologyPreference.Smime, domain.PreferredTechnology);
			Assert.Equal("pdf-secret", domain.SymmetricEncryptionPassword);
			Assert.Equal(3, domain.LevelOfTrust);
			Assert.Equal(7, domain.Gravity);
			// The domain's password is returned for Bob only when the second argument is true;
			// with false the result is null.
			Assert.Equal("pdf-secret", await partners.GetSymmetricPasswordOrNullAsync(Bob, true, CancellationToken.None));
			Assert.Null(await partners.GetSymmetricPasswordOrNullAsync(Bob, false, CancellationToken.None));
			// Exactly two artefacts were replicated: the default settings under an empty address,
			// then the domain settings under the wildcard address. The direct SQL insert adds
			// none.
			Assert.Equal(new[] { "", "*@partner.example" }, replication.Replicated.Cast<PartnerSettingsUpdatedReplicationArtefact>().Select(a => a.EmailAddress.Address));
		}

		[Fact]
		public Task LearnedAlgorithmsDoNotReplaceThoseAnAdministratorPinned() => OffTheTestThread(LearnedAlgorithmsDoNotReplaceThoseAnAdministratorPinnedAsync);

		private async Task LearnedAlgorithmsDoNotReplaceThoseAnAdministratorPinnedAsync()
		{
			var replication = new RecordingReplicationService();
			// The database handle is discarded because this test goes only through the service's
			// methods.
			PartnerService partners = CreateService("PartnerAlgorithms", CertificateService(new List<X509Certificate2>()).Object, replication, out _);
			EmailAddress dave = EmailAddress.Parse("dave@partner.example");
			// The domain entry pins SHA-256 with AES-256, and Bob's own entry pins SHA-512 with
			// AES-128.
			await partners.AddOrUpdatePartnerAsync(new EmailAddress("*", "partner.example"), null, true, MessageIntegrityCheckAlgorithm.Sha256, EncryptionAlgorithm.Aes256, null, null);
			await partners.AddOrUpdatePartnerAsync(Bob, null, true, MessageIntegrityCheckAlgorithm.Sha512, EncryptionAlgorithm.Aes128, null, null);

			// Learned values of SHA-384 and Triple DES arrive for Bob and Dave. Bob's pinned entry
			// keeps its own values, and Dave, who had no entry, gets one holding the learned
			// values.
			await partners.AddOrUpdateEncryptionPreferencesAsync(new[] { Bob, dave }, MessageIntegrityCheckAlgorithm.Sha384, RsaSignaturePadding.None, EncryptionAlgorithm.TripleDes, RsaEncryptionPadding.None, CancellationToken.None);

			RecipientSignatureSettings[] settings = await PreferencesAsync(partners, CryptograhicTechnologies.Smime, Bob, dave, Carol);
			// Bob's own pinned values win over the domain's; Dave's learned values are stored;
			// Carol has none of her own and gets the domain's.
			Assert.Equal(new EncryptionAlgorithm?[] { EncryptionAlgorithm.Aes128, EncryptionAlgorithm.TripleDes, EncryptionAlgorithm.Aes256 },
						 settings.Select(s => ((SMimeSigningAndEncryptionSettings)s.Settings).EncryptionAlgorithm));
			// Traced in the order Bob, Dave, Carol: his own pinned entry, the learned entry, then
			// the domain fallback. That gives SHA-512, SHA-384 and SHA-256.
			Assert.Equal(new MessageIntegrityCheckAlgorithm?[] { MessageIntegrityCheckAlgorithm.Sha512, MessageIntegrityCheckAlgorithm.Sha384, MessageIntegrityCheckAlgorithm.Sha256 },
						 settings.Select(s => ((SMimeSigningAndEncryptionSettings)s.Settings).SignatureAlgorithm));
			// Only Dave's entry changed, so only his is replicated.
			Assert.Equal(dave, replication.Replicated.Cast<PartnerSettingsUpdatedReplicationArtefact>().Last().EmailAddress);
		}
	}
}
