/*
 * Tests reading, exporting, unlocking, storing, editing and creating PGP keys through PgpKey,
 * using keys generated by TestPgpKeys. PgpKey is built from public ring bytes plus optional secret
 * ring bytes. Its KeyInfo is compared with BouncyCastle's own view of the same ring. The database
 * test needs a SecureDataService whose encryption password is set before SerializeToDatabase and
 * ParseFromDatabase are called with it.
 */
using System;
using System.Linq;
using System.Text;
using Brarebex;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Security;
using Brarebex.Net;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Security.Tests.Diagnostics;
using Security.Tests.SqlServer;
using Xunit;

namespace Security.Tests.Pgp
{
	// The secure data password is kept in the shared test configuration, which the certificate tests set too: not side by side with them.
	[Collection(SqlServerCollection.Name)]
	public class PgpKeyTests
	{
		private static readonly DiagnosticsTestEnvironment TestEnvironment = new DiagnosticsTestEnvironment(string.Empty);

		/// <summary>
		/// Every call sets the same encryption password, so a key is written and read back with one
		/// password.
		/// </summary>
		private static SecureDataService CreateSecureDataService()
		{
			var service = new SecureDataService(null, TestEnvironment.ConfigurationManager, new DiagnosticsService(TestEnvironment.ConfigurationManager));
			service.ChangeEncryptionPassword("database password");
			return service;
		}

		[Fact]
		public void ReadsAnArmouredPublicKeyAndWritesItBack()
		{
			// Truncated to a whole day, because key creation times keep only whole seconds and a
			// fraction would break the ValidFrom comparison.
			DateTime created = DateTime.UtcNow.AddDays(-1).Date;
			// Valid for 30 days, with no passphrase, a primary identity and one additional
			// identity.
			PgpSecretKeyRing ring = TestPgpKeys.Create(created, 30, null, "Alice Example <alice@example.com>", "Alice at work <alice@work.example>");
			PgpPublicKey primary = ring.GetPublicKey();
			PgpPublicKey subkey = ring.GetPublicKeys().ElementAt(1);

			PgpKey key = new PgpKey(TestPgpKeys.ArmouredPublicRing(ring), null);

			PgpKeyDescription info = key.KeyInfo;
			Assert.Equal("alice@example.com", info.Identity.MailAddress.Address);
			Assert.Equal("Alice Example", info.Identity.DisplayName);
			Assert.Equal(new[] { "alice@work.example" }, info.AdditionalIdentities.Select(i => i.MailAddress.Address));
			Assert.Equal(primary.GetFingerprint().ToHexString(), info.Footprint);
			Assert.False(info.HasPrivateKey);
			// KeyInfo reports its times in local time.
			Assert.Equal(created.ToLocalTime(), info.ValidFrom);
			Assert.Equal(created.AddDays(30).ToLocalTime(), info.ValidTo);
			Assert.True(key.IsValid());
			// The primary key's summary comes first and the subkey's second, in ring order; key
			// ids are compared as 16 upper-case hex digits.
			Assert.Collection(info.PgpKeySummaries,
				p => Assert.Equal((PgpKeyAlgorithm.RSA, 1024, true, false, primary.KeyId.ToString("X16")), (p.Type, p.KeyLength, p.IsEnabled, p.IsRevoked, p.KeyId)),
				s => Assert.Equal((PgpKeyAlgorithm.RSA, 1024, true, subkey.KeyId.ToString("X16")), (s.Type, s.KeyLength, s.IsEnabled, s.KeyId)));
			// Only the primary key's self-signatures are on this key, so its id is the only
			// signer.
			Assert.Equal(new[] { primary.KeyId.ToString("X16") }, info.SignerFootprints);

			// Only the public part is exported, so SecretKey stays null and the block is
			// ASCII-armoured.
			SerializedPgpKey exported = PgpKey.Export(new[] { key }, KeyExportOption.Public, null);

			string armour = Encoding.ASCII.GetString(exported.PublicKey);
			Assert.StartsWith("-----BEGIN PGP PUBLIC KEY BLOCK-----", armour);
			Assert.Contains("Version: EvdaDor ", armour);
			Assert.Null(exported.SecretKey);
			Assert.Equal(info.Footprint, exported.Footprint);
			PgpPublicKeyRing written = TestPgpKeys.ReadPublicRing(exported.PublicKey);
			Assert.Equal(primary.GetFingerprint(), written.GetPublicKey().GetFingerprint());
			Assert.Equal(primary.GetUserIds(), written.GetPublicKey().GetUserIds());
			// 30 days times 86,400 seconds gives 2,592,000 seconds of validity, carried over
			// unchanged.
			Assert.Equal(30 * 86400L, written.GetPublicKey().GetValidSeconds());
			Assert.Equal(2, written.GetPublicKeys().Count());
			// Reading the exported bytes again gives a description equal to the original one.
			Assert.Equal(info, new PgpKey(exported.PublicKey, null).KeyInfo);
		}

		[Fact]
		public void DataWithoutAKeyIsRejected()
		{
			// Bytes that hold no PGP packets are refused in the constructor.
			Assert.Throws<PgpKeyInvalidException>(() => new PgpKey(Encoding.ASCII.GetBytes("no key here"), null));
		}

		[Fact]
		public void APassphraseProtectedPrivateKeyIsUnlockedAndKeptThroughTheDatabase()
		{
			// Protected with the passphrase "secret"; 0 valid days means the key never expires.
			PgpSecretKeyRing ring = TestPgpKeys.Create(DateTime.UtcNow.AddDays(-1), 0, "secret", "Bob <bob@example.com>");
			byte[] publicRing = TestPgpKeys.PublicRing(ring);
			byte[] secretRing = TestPgpKeys.SecretRing(ring);

			// A wrong passphrase is reported as CertificatePasswordInvalidException when the
			// secret ring is unlocked.
			Assert.Throws<CertificatePasswordInvalidException>(() => new PgpKey(publicRing, secretRing, "wrong"));

			PgpKey key = new PgpKey(publicRing, secretRing, "secret");
			// The kept secret ring holds no passphrase any more.
			Assert.All(new PgpSecretKeyRing(key.SerializedPrivateKey).GetSecretKeys(), k => Assert.Equal(0, (int)k.KeyEncryptionAlgorithm));

			SecureDataService secureData = CreateSecureDataService();
			byte[] stored = key.SerializeToDatabase(secureData);
			// In the database the private key is protected with the service's password.
			Assert.DoesNotContain(new PgpSecretKeyRing(PgpUtilities.GetDecoderStream(new System.IO.MemoryStream(StoredSecretRing(stored)))).GetSecretKeys(),
				k => (int)k.KeyEncryptionAlgorithm == 0);

			// Parsing with the same service gives back an equal key that still has its private
			// part and, having no expiry, no ValidTo.
			PgpKey read = PgpKey.ParseFromDatabase(stored, secureData);
			Assert.True(read.KeyInfo.HasPrivateKey);
			Assert.Null(read.KeyInfo.ValidTo);
			Assert.Equal(key, read);
			// The read key opens without a passphrase, as it did right after unlocking.
			Assert.NotNull(new PgpSecretKeyRing(read.SerializedPrivateKey).GetSecretKey().ExtractPrivateKey(new char[0]));
		}

		/// <summary>
		/// Reads the stored layout: version 2, a first buffer that is skipped, then the buffer
		/// holding the protected secret ring.
		/// </summary>
		private static byte[] StoredSecretRing(byte[] stored)
		{
			var reader = new System.IO.BinaryReader(new System.IO.MemoryStream(stored));
			Assert.Equal(2, reader.ReadVersion());
			reader.ReadBuffer();
			return reader.ReadBuffer();
		}

		[Fact]
		public void ReplacingAdditionalIdentitiesKeepsThoseInBothLists()
		{
			PgpSecretKeyRing ring = TestPgpKeys.Create(DateTime.UtcNow.AddDays(-1), 0, null, "Carol <carol@example.com>", "carol@old.example", "Carol Work <carol@work.example>");
			PgpKey key = new PgpKey(TestPgpKeys.PublicRing(ring), TestPgpKeys.SecretRing(ring));

			key.ReplaceAdditionalIdentities(new[] { EmailAddressWithDisplayName.Parse("Carol Work <carol@work.example>"), EmailAddressWithDisplayName.Parse("carol@new.example") });

			// The primary identity is untouched, and the additional ones follow the order of the
			// replacement.
			Assert.Equal("carol@example.com", key.KeyInfo.Identity.MailAddress.Address);
			Assert.Equal(new[] { "carol@work.example", "carol@new.example" }, key.KeyInfo.AdditionalIdentities.Select(i => i.MailAddress.Address));
			PgpPublicKey written = new PgpPublicKeyRing(key.SerializedPublicKey).GetPublicKey();
			// The kept identity keeps its self-signature; the added one has none yet.
			Assert.Single(written.GetSignaturesForId("Carol Work <carol@work.example>"));
			Assert.Empty(written.GetSignaturesForId("carol@new.example"));
			// The public and secret rings stay in step and carry the same user ids.
			Assert.Equal(written.GetUserIds(), new PgpSecretKeyRing(key.SerializedPrivateKey).GetPublicKey().GetUserIds());
		}

		[Fact]
		public void ACreatedKeyIsCertifiedByTheSigningKey()
		{
			// Unprotected and without expiry, with one identity; this key signs the one created
			// below.
			PgpSecretKeyRing signerRing = TestPgpKeys.Create(DateTime.UtcNow.AddDays(-1), 0, null, "CA <ca@example.com>");
			PgpKey signer = new PgpKey(TestPgpKeys.PublicRing(signerRing), TestPgpKeys.SecretRing(signerRing));

			// The requested validity of 10.7 days comes back as ValidFrom plus 10 days, so only
			// whole days count.
			PgpKey created = PgpKey.Create(new PgpKeyCreationInfo
			{
				MailAddress = EmailAddressWithDisplayName.Parse("Dave <dave@example.com>"),
				KeyAlgorithm = PgpKeyAlgorithm.RSA,
				KeyLength = 1024,
				ValidTo = DateTime.Now.AddDays(10.7),
				SigningKey = signer
			});

			Assert.Equal("Dave <dave@example.com>", created.KeyInfo.Identity.ToString());
			Assert.True(created.KeyInfo.HasPrivateKey);
			Assert.Equal(created.KeyInfo.ValidFrom.AddDays(10), created.KeyInfo.ValidTo);
			// A single RSA key with no subkey, which both signs and encrypts.
			PgpSubkeyDescription primary = Assert.Single(created.KeyInfo.PgpKeySummaries);
			Assert.True(primary.CanSign && primary.CanEncrypt && primary.IsEnabled);
			// Sign changes only the serialized key; read again, it names the signer.
			Assert.Contains(signerRing.GetPublicKey().KeyId.ToString("X16"), new PgpKey(created.SerializedPublicKey, null).KeyInfo.SignerFootprints);
			// Among the signatures on Dave's identity, the self-signature is the one made under
			// the key's own id; the signer's certification is a separate one.
			PgpSignature preferences = new PgpPublicKeyRing(created.SerializedPublicKey).GetPublicKey().GetSignaturesForId("Dave <dave@example.com>")
				.Single(s => s.KeyId == new PgpPublicKeyRing(created.SerializedPublicKey).GetPublicKey().KeyId);
			// The self-signature lists its preferred symmetric algorithms in exactly this order.
			Assert.Equal(new[] { 9, 8, 7, 2 }, preferences.GetHashedSubPackets().GetPreferredSymmetricAlgorithms());
		}
	}
}
