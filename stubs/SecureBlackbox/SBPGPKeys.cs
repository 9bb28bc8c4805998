// Replaces SecureBlackbox's OpenPGP classes (here: the SBPGPKeys keyring, public and secret keys) and hands the work on to
// BouncyCastle's OpenPGP classes, which read and write the key rings, armour, user ids, signatures and key material.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Bcpg.Sig;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;

using SBPGPConstants;
using SBPGPEntities;
using SBPGPUtils;

namespace SBPGPKeys
{
	/// <summary>
	/// Raised before a secret key makes a signature over <paramref name="subject"/> (a user id), so the
	/// handler can add subpackets to it.
	/// </summary>
	public delegate void TSBPGPSignEvent(object sender, TElPGPSignature signature, object subject);

	/// <summary>
	/// A set of public keys and secret keys, read from and written to key ring streams (binary or armoured).
	/// </summary>
	public class TElPGPKeyring : IDisposable
	{
		private readonly List<TElPGPPublicKey> _PublicKeys = new List<TElPGPPublicKey>();
		private readonly List<TElPGPSecretKey> _SecretKeys = new List<TElPGPSecretKey>();

		/// <summary>
		/// Gets or sets whether the secret key ring carries the signatures of the keys. BouncyCastle's secret
		/// key rings always hold them, which is what the callers ask for.
		/// </summary>
		public bool SaveSecretKeySignatures { get; set; } = true;

		/// <summary>
		/// Gets or sets whether trust packets are written to the public key ring.
		/// </summary>
		public bool WriteTrust { get; set; } = true;

		/// <summary>
		/// The armour headers ("Name: value") written when the rings are saved armoured.
		/// </summary>
		public List<string> ArmorHeaders { get; } = new List<string>();

		public int PublicCount => _PublicKeys.Count;

		public int SecretCount => _SecretKeys.Count;

		public TElPGPPublicKey GetPublicKeys(int index)
		{
			return _PublicKeys[index];
		}

		public TElPGPSecretKey GetSecretKeys(int index)
		{
			return _SecretKeys[index];
		}

		/// <summary>
		/// Adds a secret key and, unless the ring has it already, its public key.
		/// </summary>
		public void AddSecretKey(TElPGPSecretKey key)
		{
			TElPGPPublicKey existing = FindPublicKey(key.PublicKey.Key.KeyId);
			if (existing == null)
			{
				_PublicKeys.Add(key.PublicKey);
			}
			else
			{
				key.PublicKey = existing;
			}

			_SecretKeys.Add(key);
		}

		/// <summary>
		/// Reads the keys of a public and (optionally) a secret key ring stream, binary or armoured. A key the
		/// ring holds already is kept as it is. With <paramref name="clear"/> the ring is emptied first.
		/// </summary>
		public void Load(Stream publicStream, Stream secretStream, bool clear)
		{
			if (clear)
			{
				_PublicKeys.Clear();
				_SecretKeys.Clear();
			}

			if (publicStream != null)
			{
				PgpPublicKeyRingBundle bundle = new PgpPublicKeyRingBundle(Read(publicStream, out bool empty));
				if (!empty && bundle.Count == 0) throw new PgpException("The public key data holds no key ring.");
				foreach (PgpPublicKeyRing ring in bundle.GetKeyRings())
				{
					if (FindPublicKey(ring.GetPublicKey().KeyId) == null)
					{
						_PublicKeys.Add(new TElPGPPublicKey(ring));
					}
				}
			}

			if (secretStream != null)
			{
				PgpSecretKeyRingBundle bundle = new PgpSecretKeyRingBundle(Read(secretStream, out bool empty));
				if (!empty && bundle.Count == 0) throw new PgpException("The secret key data holds no key ring.");
				foreach (PgpSecretKeyRing ring in bundle.GetKeyRings())
				{
					long keyId = ring.GetSecretKey().KeyId;
					if (_SecretKeys.Any(k => k.Secret.KeyId == keyId))
					{
						continue;
					}

					TElPGPPublicKey publicKey = FindPublicKey(keyId);
					if (publicKey == null)
					{
						publicKey = new TElPGPPublicKey(TElPGPPublicKey.Encode(ring.GetPublicKeys()));
						_PublicKeys.Add(publicKey);
					}

					_SecretKeys.Add(new TElPGPSecretKey(ring, publicKey));
				}
			}
		}

		/// <summary>
		/// Writes the public keys to <paramref name="publicStream"/> and, if given, the secret keys to
		/// <paramref name="secretStream"/>; armoured with <see cref="ArmorHeaders"/> or binary. A ring without
		/// keys writes nothing.
		/// </summary>
		public void Save(Stream publicStream, Stream secretStream, bool armor)
		{
			if (publicStream != null && _PublicKeys.Count > 0)
			{
				Write(publicStream, armor, output => _PublicKeys.ForEach(key => key.ToRing(!WriteTrust).Encode(output)));
			}

			if (secretStream != null && _SecretKeys.Count > 0)
			{
				Write(secretStream, armor, output => _SecretKeys.ForEach(key => key.ToRing().Encode(output)));
			}
		}

		/// <summary>
		/// The stream's key ring data, unarmoured if it is armoured.
		/// </summary>
		private static Stream Read(Stream stream, out bool empty)
		{
			MemoryStream data = new MemoryStream();
			stream.CopyTo(data);
			data.Position = 0;
			empty = data.Length == 0;
			return empty ? (Stream)data : PgpUtilities.GetDecoderStream(data);
		}

		private void Write(Stream stream, bool armor, Action<Stream> write)
		{
			if (!armor)
			{
				write(stream);
				return;
			}

			Dictionary<string, string> headers = ArmorHeaders
				.Select(header => header.Split(new[] { ':' }, 2))
				.ToDictionary(parts => parts[0].Trim(), parts => parts.Length > 1 ? parts[1].Trim() : string.Empty);

			using (ArmoredOutputStream armored = new ArmoredOutputStream(stream, headers, false))
			{
				write(armored);
			}
		}

		private TElPGPPublicKey FindPublicKey(long keyId)
		{
			return _PublicKeys.FirstOrDefault(k => k.Key.KeyId == keyId);
		}

		public void Dispose()
		{
			_PublicKeys.Clear();
			_SecretKeys.Clear();
		}
	}

	/// <summary>
	/// What primary keys and subkeys have in common.
	/// </summary>
	public abstract class TElPGPCustomPublicKey
	{
		protected TElPGPCustomPublicKey(PgpPublicKey key)
		{
			Key = key;
		}

		internal PgpPublicKey Key { get; }

		/// <summary>
		/// The OpenPGP public key algorithm id (1 RSA, 16 ElGamal, 17 DSA, …).
		/// </summary>
		public int PublicKeyAlgorithm => (int)Key.Algorithm;

		public int BitsInKey => Key.BitStrength;

		public bool Revoked => Key.IsRevoked();

		/// <summary>
		/// Gets whether the key is not revoked and carries a valid signature of its primary key.
		/// </summary>
		public abstract bool Enabled { get; }

		public byte[] KeyID()
		{
			return PGPUtils.KeyIDToBytes(Key.KeyId);
		}

		protected static bool Verifies(PgpSignature signature, PgpPublicKey signer, Func<PgpSignature, bool> verify)
		{
			if (signature.KeyId != signer.KeyId)
			{
				return false;
			}

			try
			{
				signature.InitVerify(signer);
				return verify(signature);
			}
			catch (PgpException)
			{
				return false;
			}
		}
	}

	/// <summary>
	/// A subkey of a public key.
	/// </summary>
	public class TElPGPPublicSubkey : TElPGPCustomPublicKey
	{
		private readonly PgpPublicKey _PrimaryKey;

		internal TElPGPPublicSubkey(PgpPublicKey key, PgpPublicKey primaryKey) : base(key)
		{
			_PrimaryKey = primaryKey;
		}

		public override bool Enabled => !Revoked && Key.GetSignaturesOfType(PgpSignature.SubkeyBinding)
			.Any(signature => Verifies(signature, _PrimaryKey, s => s.VerifyCertification(_PrimaryKey, Key)));
	}

	/// <summary>
	/// A primary public key with its user ids and subkeys.
	/// </summary>
	public class TElPGPPublicKey : TElPGPCustomPublicKey
	{
		private readonly List<TElPGPPublicSubkey> _Subkeys;
		private readonly List<TElPGPUserID> _UserIDs = new List<TElPGPUserID>();

		internal TElPGPPublicKey(PgpPublicKeyRing ring) : base(ring.GetPublicKey())
		{
			_Subkeys = ring.GetPublicKeys().Skip(1).Select(subkey => new TElPGPPublicSubkey(subkey, Key)).ToList();

			foreach (byte[] rawId in Key.GetRawUserIds())
			{
				TElPGPUserID user = new TElPGPUserID { Name = PGPUtils.UserIDToString(rawId) };
				foreach (PgpSignature signature in Key.GetSignaturesForId(rawId))
				{
					user.AddSignature(new TElPGPSignature { Signature = signature });
				}
				_UserIDs.Add(user);
			}
		}

		public int SubkeyCount => _Subkeys.Count;

		public TElPGPCustomPublicKey GetSubkeys(int index)
		{
			return _Subkeys[index];
		}

		public int UserIDCount => _UserIDs.Count;

		public TElPGPUserID GetUserID(int index)
		{
			return _UserIDs[index];
		}

		public void AddUserID(TElPGPUserID user)
		{
			_UserIDs.Add(user);
		}

		public void RemoveUserID(int index)
		{
			_UserIDs.RemoveAt(index);
		}

		/// <summary>
		/// Gets whether the key is not revoked and one of its user ids carries a valid self-signature.
		/// </summary>
		public override bool Enabled => !Revoked && _UserIDs.Any(user => Enumerable.Range(0, user.SignatureCount)
			.Select(i => user.GetSignatures(i).Signature)
			.Any(signature => PgpSignature.IsCertification(signature.SignatureType)
							  && Verifies(signature, Key, s => s.VerifyCertification(user.Name, Key))));

		/// <summary>
		/// The fingerprint (20 bytes for version 4 keys).
		/// </summary>
		public byte[] KeyFP()
		{
			return Key.GetFingerprint();
		}

		/// <summary>
		/// The creation time of the key, in UTC.
		/// </summary>
		public DateTime Timestamp => DateTime.SpecifyKind(Key.CreationTime, DateTimeKind.Utc);

		/// <summary>
		/// The validity of the key in whole days from its creation; 0 when it does not expire.
		/// </summary>
		public int Expires => (int)(Key.GetValidSeconds() / 86400);

		/// <summary>
		/// The key as BouncyCastle's key ring: the primary key with its own signatures, the user ids as they
		/// stand now with their signatures, then the subkeys.
		/// </summary>
		internal PgpPublicKeyRing ToRing(bool forTransfer)
		{
			PgpPublicKey primaryKey = Key;
			foreach (byte[] rawId in Key.GetRawUserIds().ToList())
			{
				primaryKey = PgpPublicKey.RemoveCertification(primaryKey, rawId) ?? primaryKey;
			}

			MemoryStream buffer = new MemoryStream();
			BcpgOutputStream output = new BcpgOutputStream(buffer);
			primaryKey.Encode(output, forTransfer);

			foreach (TElPGPUserID user in _UserIDs)
			{
				output.WritePacket(new UserIdPacket(user.RawName));
				for (int i = 0; i < user.SignatureCount; i++)
				{
					user.GetSignatures(i).Signature.Encode(output, forTransfer);
				}
			}

			foreach (TElPGPPublicSubkey subkey in _Subkeys)
			{
				EncodeSubkey(subkey.Key, output, forTransfer);
			}

			output.Flush();
			return new PgpPublicKeyRing(buffer.ToArray());
		}

		internal static PgpPublicKeyRing Encode(IEnumerable<PgpPublicKey> keys)
		{
			MemoryStream buffer = new MemoryStream();
			BcpgOutputStream output = new BcpgOutputStream(buffer);
			bool subkey = false;
			foreach (PgpPublicKey key in keys)
			{
				if (subkey)
				{
					EncodeSubkey(key, output, false);
				}
				else
				{
					key.Encode(output, false);
				}
				subkey = true;
			}
			output.Flush();
			return new PgpPublicKeyRing(buffer.ToArray());
		}

		/// <summary>
		/// Writes a subkey with its signatures. The public part of a secret subkey carries a primary key packet;
		/// it is written as the subkey packet it stands for.
		/// </summary>
		private static void EncodeSubkey(PgpPublicKey key, BcpgOutputStream output, bool forTransfer)
		{
			if (key.PublicKeyPacket is PublicSubkeyPacket)
			{
				key.Encode(output, forTransfer);
				return;
			}

			output.WritePacket(new PublicSubkeyPacket(key.Algorithm, key.PublicKeyPacket.GetTime(), key.PublicKeyPacket.Key));
			foreach (PgpSignature signature in key.GetSignatures())
			{
				signature.Encode(output, forTransfer);
			}
		}
	}

	/// <summary>
	/// What secret keys and secret subkeys have in common: the passphrase that unlocks them.
	/// </summary>
	public abstract class TElPGPCustomSecretKey
	{
		internal PgpSecretKey Secret { get; set; }

		/// <summary>
		/// Gets or sets the passphrase used to unlock the key.
		/// </summary>
		public string Passphrase { get; set; }

		/// <summary>
		/// Gets whether the key is unprotected or <see cref="Passphrase"/> unlocks it.
		/// </summary>
		public bool PassphraseValid()
		{
			if (Secret.KeyEncryptionAlgorithm == SymmetricKeyAlgorithmTag.Null)
			{
				return true;
			}

			try
			{
				Secret.ExtractPrivateKey(ToChars(Passphrase));
				return true;
			}
			catch (PgpException)
			{
				return false;
			}
		}

		/// <summary>
		/// Unlocks the key with <see cref="Passphrase"/> and protects it with <paramref name="passphrase"/>:
		/// not at all with <see cref="TSBPGPProtectionType.ptNone"/>, with AES-256 with <see cref="TSBPGPProtectionType.ptHigh"/>.
		/// </summary>
		public void ChangePassphrase(string passphrase, TSBPGPProtectionType protection)
		{
			SymmetricKeyAlgorithmTag algorithm = protection == TSBPGPProtectionType.ptNone ? SymmetricKeyAlgorithmTag.Null : SymmetricKeyAlgorithmTag.Aes256;
			Secret = PgpSecretKey.CopyWithNewPassword(Secret, ToChars(Passphrase), ToChars(passphrase), algorithm, new SecureRandom());
			Passphrase = passphrase;
		}

		internal PgpPrivateKey ExtractPrivateKey()
		{
			return Secret.ExtractPrivateKey(ToChars(Passphrase));
		}

		internal static char[] ToChars(string passphrase)
		{
			return (passphrase ?? string.Empty).ToCharArray();
		}
	}

	/// <summary>
	/// The secret part of a subkey.
	/// </summary>
	public class TElPGPSecretSubkey : TElPGPCustomSecretKey
	{
		internal TElPGPSecretSubkey(PgpSecretKey secret)
		{
			Secret = secret;
		}
	}

	/// <summary>
	/// A secret primary key with its secret subkeys; its public part is <see cref="PublicKey"/>.
	/// </summary>
	public class TElPGPSecretKey : TElPGPCustomSecretKey
	{
		private readonly SecureRandom _Random = new SecureRandom();
		private List<TElPGPSecretSubkey> _Subkeys = new List<TElPGPSecretSubkey>();

		public TElPGPSecretKey()
		{
		}

		internal TElPGPSecretKey(PgpSecretKeyRing ring, TElPGPPublicKey publicKey)
		{
			SetKeys(ring, publicKey);
		}

		private void SetKeys(PgpSecretKeyRing ring, TElPGPPublicKey publicKey)
		{
			Secret = ring.GetSecretKey();
			_Subkeys = ring.GetSecretKeys().Skip(1).Select(secret => new TElPGPSecretSubkey(secret)).ToList();
			PublicKey = publicKey;
		}

		/// <summary>
		/// Raised before this key signs a user id.
		/// </summary>
		public event TSBPGPSignEvent OnBeforeSign;

		public TElPGPPublicKey PublicKey { get; internal set; }

		public int SubkeyCount => _Subkeys.Count;

		public TElPGPSecretSubkey GetSubkeys(int index)
		{
			return _Subkeys[index];
		}

		/// <summary>
		/// Gets the user this key was last bound to; binding does not change the keys or the rings written.
		/// </summary>
		public TElPGPCustomUser BoundUser { get; private set; }

		/// <summary>
		/// Binds the key to the user it is unlocked for.
		/// </summary>
		public void BindUser(TElPGPCustomUser user)
		{
			BoundUser = user;
		}

		/// <summary>
		/// Makes a new key of <paramref name="algorithm"/> that signs and, where the algorithm can, encrypts,
		/// with the user id <paramref name="userName"/>, valid for <paramref name="expires"/> days (0: no expiry).
		/// </summary>
		public void Generate(string passphrase, int bits, int algorithm, string userName, bool useOldPackets, int expires)
		{
			if (useOldPackets) throw new NotSupportedException("Only version 4 keys are made.");

			Generate(passphrase, MakeKeyPair(algorithm, bits), null, userName, expires);
		}

		/// <summary>
		/// Makes a new signing primary key of <paramref name="algorithm"/> with an encryption subkey of
		/// <paramref name="subkeyAlgorithm"/>, the user id <paramref name="userName"/>, valid for
		/// <paramref name="expires"/> days (0: no expiry).
		/// </summary>
		public void Generate(string passphrase, int bits, int algorithm, int subkeyBits, int subkeyAlgorithm, string userName, int expires)
		{
			Generate(passphrase, MakeKeyPair(algorithm, bits), MakeKeyPair(subkeyAlgorithm, subkeyBits), userName, expires);
		}

		private void Generate(string passphrase, PgpKeyPair primaryKey, PgpKeyPair subkey, string userName, int expires)
		{
			TElPGPUserID user = new TElPGPUserID { Name = userName };
			TElPGPSignature selfSignature = new TElPGPSignature();
			OnBeforeSign?.Invoke(this, selfSignature, user);

			int primaryFlags = KeyFlags.CertifyOther | KeyFlags.SignData;
			if (subkey == null && CanEncrypt(primaryKey.PublicKey.Algorithm))
			{
				primaryFlags |= KeyFlags.EncryptComms | KeyFlags.EncryptStorage;
			}

			PgpKeyRingGenerator generator = new PgpKeyRingGenerator(PgpSignature.PositiveCertification, primaryKey, userName,
				string.IsNullOrEmpty(passphrase) ? SymmetricKeyAlgorithmTag.Null : SymmetricKeyAlgorithmTag.Aes256, ToChars(passphrase), true,
				KeyPackets(selfSignature, primaryFlags, expires, out PgpSignatureSubpacketVector unhashed), unhashed, _Random);

			if (subkey != null)
			{
				int subkeyFlags = CanEncrypt(subkey.PublicKey.Algorithm) ? KeyFlags.EncryptComms | KeyFlags.EncryptStorage : KeyFlags.SignData;
				generator.AddSubKey(subkey, KeyPackets(new TElPGPSignature(), subkeyFlags, expires, out PgpSignatureSubpacketVector subkeyUnhashed), subkeyUnhashed);
			}

			SetKeys(generator.GenerateSecretKeyRing(), new TElPGPPublicKey(generator.GeneratePublicKeyRing()));
			Passphrase = passphrase;
		}

		private static PgpSignatureSubpacketVector KeyPackets(TElPGPSignature signature, int keyFlags, int expires, out PgpSignatureSubpacketVector unhashed)
		{
			PgpSignatureSubpacketGenerator hashedGenerator = new PgpSignatureSubpacketGenerator();
			PgpSignatureSubpacketGenerator unhashedGenerator = new PgpSignatureSubpacketGenerator();
			signature.AddSubpackets(hashedGenerator, unhashedGenerator);
			hashedGenerator.SetKeyFlags(false, keyFlags);
			if (expires > 0)
			{
				hashedGenerator.SetKeyExpirationTime(false, expires * 86400L);
			}

			unhashed = unhashedGenerator.Generate();
			return hashedGenerator.Generate();
		}

		private static bool CanEncrypt(PublicKeyAlgorithmTag algorithm)
		{
			return algorithm == PublicKeyAlgorithmTag.RsaGeneral || algorithm == PublicKeyAlgorithmTag.RsaEncrypt
				|| algorithm == PublicKeyAlgorithmTag.ElGamalEncrypt || algorithm == PublicKeyAlgorithmTag.ElGamalGeneral;
		}

		private PgpKeyPair MakeKeyPair(int algorithm, int bits)
		{
			IAsymmetricCipherKeyPairGenerator generator;
			switch ((PublicKeyAlgorithmTag)algorithm)
			{
				case PublicKeyAlgorithmTag.RsaGeneral:
				case PublicKeyAlgorithmTag.RsaEncrypt:
				case PublicKeyAlgorithmTag.RsaSign:
					generator = new RsaKeyPairGenerator();
					generator.Init(new RsaKeyGenerationParameters(BigInteger.ValueOf(0x10001), _Random, bits, 100));
					break;
				case PublicKeyAlgorithmTag.Dsa:
					DsaParametersGenerator dsaParameters;
					if (bits <= 1024)
					{
						dsaParameters = new DsaParametersGenerator();
						dsaParameters.Init(bits, 80, _Random);
					}
					else
					{
						dsaParameters = new DsaParametersGenerator(new Sha256Digest());
						dsaParameters.Init(new DsaParameterGenerationParameters(bits, 256, 80, _Random));
					}
					generator = new DsaKeyPairGenerator();
					generator.Init(new DsaKeyGenerationParameters(_Random, dsaParameters.GenerateParameters()));
					break;
				case PublicKeyAlgorithmTag.ElGamalEncrypt:
				case PublicKeyAlgorithmTag.ElGamalGeneral:
					generator = new ElGamalKeyPairGenerator();
					generator.Init(new ElGamalKeyGenerationParameters(_Random, ElGamalGroup(bits)));
					break;
				default:
					throw new NotSupportedException($"Keys of the algorithm {algorithm} can not be made.");
			}

			return new PgpKeyPair((PublicKeyAlgorithmTag)algorithm, generator.GenerateKeyPair(), DateTime.UtcNow);
		}

		/// <summary>
		/// The RFC 3526 group of that size, where there is one; otherwise a new group (slow: a safe prime is searched).
		/// </summary>
		private ElGamalParameters ElGamalGroup(int bits)
		{
			DHParameters group = new[] { DHStandardGroups.rfc3526_1536, DHStandardGroups.rfc3526_2048, DHStandardGroups.rfc3526_3072,
					DHStandardGroups.rfc3526_4096, DHStandardGroups.rfc3526_6144, DHStandardGroups.rfc3526_8192 }
				.FirstOrDefault(g => g.P.BitLength == bits);
			if (group != null)
			{
				return new ElGamalParameters(group.P, group.G);
			}

			ElGamalParametersGenerator parameters = new ElGamalParametersGenerator();
			parameters.Init(bits, 80, _Random);
			return parameters.GenerateParameters();
		}

		/// <summary>
		/// Certifies <paramref name="user"/> of <paramref name="publicKey"/> with this key into
		/// <paramref name="signature"/>; <paramref name="certificationType"/> 0 to 3 gives signature types 0x10
		/// (generic) to 0x13 (positive). The caller adds the signature to the user.
		/// </summary>
		public void Sign(TElPGPPublicKey publicKey, TElPGPUserID user, TElPGPSignature signature, int certificationType)
		{
			OnBeforeSign?.Invoke(this, signature, user);

			PgpSignatureSubpacketGenerator hashed = new PgpSignatureSubpacketGenerator();
			PgpSignatureSubpacketGenerator unhashed = new PgpSignatureSubpacketGenerator();
			signature.AddSubpackets(hashed, unhashed);
			hashed.SetSignatureCreationTime(false, DateTime.UtcNow);
			hashed.SetIssuerKeyID(false, Secret.KeyId);

			PgpSignatureGenerator generator = new PgpSignatureGenerator(Secret.PublicKey.Algorithm, HashAlgorithmTag.Sha256);
			generator.InitSign(PgpSignature.DefaultCertification + certificationType, ExtractPrivateKey(), _Random);
			generator.SetHashedSubpackets(hashed.Generate());
			generator.SetUnhashedSubpackets(unhashed.Generate());
			signature.Signature = generator.GenerateCertification(user.Name, publicKey.Key);
		}

		/// <summary>
		/// The secret key ring: the secret keys as they stand now, with the user ids and signatures of
		/// <see cref="PublicKey"/>.
		/// </summary>
		internal PgpSecretKeyRing ToRing()
		{
			MemoryStream buffer = new MemoryStream();
			Secret.Encode(buffer);
			foreach (TElPGPSecretSubkey subkey in _Subkeys)
			{
				subkey.Secret.Encode(buffer);
			}

			return PgpSecretKeyRing.ReplacePublicKeys(new PgpSecretKeyRing(buffer.ToArray()), PublicKey.ToRing(true));
		}
	}
}
