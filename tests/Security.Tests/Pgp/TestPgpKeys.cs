/*
 * Builds throwaway OpenPGP keys for tests and writes them out as binary or ASCII-armoured rings.
 * Create generates two fresh 1024-bit RSA key pairs: the first becomes the certifying and signing
 * primary key, the second an encryption subkey. The ring generator binds the first user id, and
 * every further one gets an added self-certification. The extended public key is then put back
 * into the secret ring. The other helpers encode rings or read one back.
 */
using System;
using System.IO;
using System.Text;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Bcpg.Sig;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;

namespace Security.Tests.Pgp
{
	/// <summary>
	/// PGP keys made with BouncyCastle: an RSA signing primary key with an RSA encryption subkey, one user id
	/// per given name, valid for the given days from its creation.
	/// </summary>
	internal static class TestPgpKeys
	{
		/// <summary>
		/// One random source shared by all key and signature creation.
		/// </summary>
		private static readonly SecureRandom Random = new SecureRandom();

		/// <summary>
		/// userIds needs at least one entry, and the first becomes the primary identity.
		/// </summary>
		public static PgpSecretKeyRing Create(DateTime created, int validDays, string passphrase, params string[] userIds)
		{
			PgpKeyPair primary = new PgpKeyPair(PublicKeyAlgorithmTag.RsaGeneral, NewRsa(), created);
			PgpKeyPair subkey = new PgpKeyPair(PublicKeyAlgorithmTag.RsaGeneral, NewRsa(), created);

			// Without a passphrase, the secret keys are stored unprotected under the Null
			// algorithm; otherwise they are protected with AES-256 and the passphrase. The true
			// asks for SHA-1 checksums on the secret keys.
			PgpKeyRingGenerator generator = new PgpKeyRingGenerator(PgpSignature.PositiveCertification, primary, userIds[0],
				passphrase == null ? SymmetricKeyAlgorithmTag.Null : SymmetricKeyAlgorithmTag.Aes256, (passphrase ?? "").ToCharArray(), true,
				Packets(KeyFlags.CertifyOther | KeyFlags.SignData, validDays), null, Random);
			generator.AddSubKey(subkey, Packets(KeyFlags.EncryptComms | KeyFlags.EncryptStorage, validDays), null);
			PgpSecretKeyRing ring = generator.GenerateSecretKeyRing();
			PgpPublicKeyRing publicRing = generator.GeneratePublicKeyRing();

			// Further user ids, each with a self-signature of the primary key.
			PgpPublicKey publicKey = publicRing.GetPublicKey();
			// AddCertification returns a new key object, so publicKey is reassigned to collect
			// every added user id.
			for (int i = 1; i < userIds.Length; i++)
			{
				PgpSignatureGenerator certifier = new PgpSignatureGenerator(PublicKeyAlgorithmTag.RsaGeneral, HashAlgorithmTag.Sha256);
				certifier.InitSign(PgpSignature.PositiveCertification, primary.PrivateKey);
				certifier.SetHashedSubpackets(Packets(KeyFlags.CertifyOther | KeyFlags.SignData, validDays));
				publicKey = PgpPublicKey.AddCertification(publicKey, userIds[i], certifier.GenerateCertification(userIds[i], publicKey));
			}

			// The secret ring receives the extended public key, so both rings list the same user
			// ids.
			return PgpSecretKeyRing.ReplacePublicKeys(ring, PgpPublicKeyRing.InsertPublicKey(publicRing, publicKey));
		}

		/// <summary>
		/// Every public key of the ring, primary first, is written one after another without
		/// armour.
		/// </summary>
		public static byte[] PublicRing(PgpSecretKeyRing ring) => Encode(s => { foreach (PgpPublicKey key in ring.GetPublicKeys()) key.Encode(s); }, false);

		public static byte[] ArmouredPublicRing(PgpSecretKeyRing ring) => Encode(s => { foreach (PgpPublicKey key in ring.GetPublicKeys()) key.Encode(s); }, true);

		public static byte[] SecretRing(PgpSecretKeyRing ring) => ring.GetEncoded();

		/// <summary>
		/// The decoder stream reads armoured and binary input alike.
		/// </summary>
		public static PgpPublicKeyRing ReadPublicRing(byte[] data) => new PgpPublicKeyRing(PgpUtilities.GetDecoderStream(new MemoryStream(data)));

		private static byte[] Encode(Action<Stream> write, bool armour)
		{
			MemoryStream buffer = new MemoryStream();
			if (armour)
			{
				// Disposing the armoured stream writes the closing armour lines before the buffer
				// is copied, and ToArray still works on a closed MemoryStream.
				using (ArmoredOutputStream armoured = new ArmoredOutputStream(buffer))
				{
					write(armoured);
				}
			}
			else
			{
				write(buffer);
			}

			return buffer.ToArray();
		}

		private static PgpSignatureSubpacketVector Packets(int keyFlags, int validDays)
		{
			PgpSignatureSubpacketGenerator packets = new PgpSignatureSubpacketGenerator();
			packets.SetKeyFlags(false, keyFlags);
			// With 0 days no expiry is written; 30 days gives 2,592,000 seconds from creation.
			if (validDays > 0)
			{
				packets.SetKeyExpirationTime(false, validDays * 86400L);
			}
			return packets.Generate();
		}

		private static Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair NewRsa()
		{
			RsaKeyPairGenerator generator = new RsaKeyPairGenerator();
			// Public exponent 65537, a 1024-bit modulus and primality certainty 80: small keys
			// that are quick to generate.
			generator.Init(new RsaKeyGenerationParameters(BigInteger.ValueOf(0x10001), Random, 1024, 80));
			return generator.GenerateKeyPair();
		}
	}
}
