/*
 * Wraps an OpenPGP keyring that is held as serialized public and private key bytes, together with
 * a parsed description (KeyInfo) that drives identity, validity and equality. Operations that
 * change a key load a fresh keyring from those bytes through Load, change it, and write it back
 * with Save; ReplaceAdditionalIdentities also calls Initialize to rebuild KeyInfo. When Load is
 * given a passphrase, it strips passphrase protection, so later loads need none. Export protects
 * private keys again with a password for output. SerializeToDatabase and ParseFromDatabase wrap
 * that output in a versioned binary layout through a secure data service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

using ARSoft.Tools.Net;

using InfiniTec.Collection.Generic;

using JetBrains.Annotations;

using Brarebex.Net;
using Brarebex.EvdaDor.Security.KeyManagement;
using Brarebex.EvdaDor.WebServices;

using SBPGPConstants;
using SBPGPEntities;
using SBPGPKeys;
using SBPGPUtils;

namespace Brarebex.EvdaDor.Security
{
	internal class PgpKey : IPgpKey, IEquatable<IPgpKey>, IEquatable<PgpKey>
	{
		/// <summary>
		/// Used by Create on a freshly generated keyring: Save must run before Initialize so the
		/// serialized bytes and KeyInfo describe the same keyring.
		/// </summary>
		private PgpKey(TElPGPKeyring keyring)
		{
			Save(keyring);
			Initialize(keyring);
		}

		private void Save(TElPGPKeyring keyring)
		{
			MemoryStream publicKeyBuffer = new MemoryStream();
			MemoryStream privateKeyBuffer = new MemoryStream();

			keyring.SaveSecretKeySignatures = true;
			// Secret key signatures are kept in the saved output, and the private buffer is filled
			// only when the keyring holds secret keys.
			keyring.Save(publicKeyBuffer, privateKeyBuffer, false);

			// These byte arrays are the only persistent form of the key; Sign,
			// ReplaceAdditionalIdentities and Export all rebuild keyrings from them.
			SerializedPublicKey = publicKeyBuffer.ToArray();
			SerializedPrivateKey = privateKeyBuffer.ToArray();
		}

		public PgpKey([NotNull] byte[] publicKey, [CanBeNull] byte[] privateKey, string encryptionKey = null)
		{
			if (publicKey == null) throw new ArgumentNullException(nameof(publicKey));

			using (TElPGPKeyring keyRing = Load(publicKey, privateKey, encryptionKey))
			{
				Save(keyRing);
				Initialize(keyRing);
			}
		}

		private static TElPGPKeyring Load(byte[] publicKey, byte[] privateKey, string encryptionKey = null)
		{
			TElPGPKeyring keyring = new TElPGPKeyring();

			try
			{
				// Any parse failure, whatever its cause, is reported uniformly as
				// PgpKeyInvalidException.
				keyring.Load(new MemoryStream(publicKey), privateKey != null ? new MemoryStream(privateKey) : null, true);
			}
			catch (Exception)
			{
				throw new PgpKeyInvalidException("The provided data contains no valid PGP key");
			}

			// Without a passphrase, secret keys are loaded as they are, so callers such as Sign
			// and ReplaceAdditionalIdentities, which pass none, depend on the stored private bytes
			// already being unprotected.
			if (encryptionKey.IsNotNullOrEmpty())
			{
				// Unlock every private key with the passphrase and remove its protection.
				foreach (TElPGPSecretKey secretKey in Enumerable.Range(0, keyring.SecretCount).Select(keyring.GetSecretKeys))
				{
					if (secretKey.PassphraseValid() == false)
					{
						secretKey.BindUser(new TElPGPCustomUser());
						secretKey.Passphrase = encryptionKey;

						if (secretKey.PassphraseValid() == false)
						{
							throw new CertificatePasswordInvalidException("Invalid passphrase for PGPKey.");
						}
					}

					// Drops protection even when the key was already unlocked, so the bytes saved
					// by the caller hold the private key without a passphrase.
					secretKey.ChangePassphrase(null, TSBPGPProtectionType.ptNone);

					// Destructively attempt to get the private keys of all subkeys with the given passphrase
					foreach (TElPGPSecretSubkey subKey in Enumerable.Range(0, secretKey.SubkeyCount).Select(secretKey.GetSubkeys))
					{
						if (!subKey.PassphraseValid())
						{
							subKey.Passphrase = encryptionKey;
							if (subKey.PassphraseValid() == false)
							{
								throw new CertificatePasswordInvalidException("Invalid passphrase for PGPKey.");
							}
						}
						subKey.ChangePassphrase(null, TSBPGPProtectionType.ptNone);
					}
				}
			}

			return keyring;
		}

		public PgpKeyDescription KeyInfo { get; private set; }

		/// <summary>
		/// Both bounds are exclusive, and a missing ValidTo counts as DateTime.MaxValue; for
		/// example, a key valid from 1 Jan with no expiry is valid at any later moment, but not at
		/// exactly 1 Jan 00:00.
		/// </summary>
		public bool IsValid()
		{
			DateTime now = DateTime.Now;
			return now > KeyInfo.ValidFrom && now < KeyInfo.ValidTo.GetValueOrDefault(DateTime.MaxValue);
		}

		/// <summary>
		/// Adds a certification from this key's first secret key to the first user ID of the other
		/// key's first public key, then rewrites the other key's serialized bytes. This key is left
		/// unchanged, and the other key's KeyInfo is not rebuilt here.
		/// </summary>
		public void Sign(IPgpKey pgpKey)
		{
			PgpKey other = pgpKey as PgpKey;

			// Only PgpKey instances expose the serialized bytes needed to load both keyrings.
			if (other == null)
			{
				throw new ArgumentException(@"The Pgp has an invalid type", nameof(pgpKey));
			}

			using (TElPGPKeyring self = Load(SerializedPublicKey, SerializedPrivateKey))
			{
				using (TElPGPKeyring otherKey = Load(other.SerializedPublicKey, other.SerializedPrivateKey))
				{
					var newSignature = new TElPGPSignature();

					TElPGPSecretKey mySecretKey = self.GetSecretKeys(0);
					TElPGPPublicKey otherPublicKey = otherKey.GetPublicKeys(0);
					TElPGPUserID otherKeysUserId = otherPublicKey.GetUserID(0);

					mySecretKey.Sign(otherPublicKey, otherKeysUserId, newSignature, 3);
					otherKeysUserId.AddSignature(newSignature);

					other.Save(otherKey);
				}
			}
		}

		/// <summary>
		/// Two distinct instances are equal when their KeyInfo descriptions are equal, independent
		/// of the raw bytes.
		/// </summary>
		public bool Equals(PgpKey other)
		{
			if (other == null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			return Equals(KeyInfo, other.KeyInfo);
		}

		public bool Equals(IPgpKey other)
		{
			return other != null && other.KeyInfo.Equals(KeyInfo);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			// Exact type match keeps equality symmetric with subclasses.
			if (obj.GetType() != GetType())
			{
				return false;
			}

			return Equals((PgpKey)obj);
		}

		/// <summary>
		/// Hashes KeyInfo so it stays consistent with the KeyInfo-based Equals.
		/// </summary>
		public override int GetHashCode()
		{
			return KeyInfo?.GetHashCode() ?? 0;
		}

		/// <summary>
		/// Routes through object.Equals, which handles null on either side before calling the
		/// overridden Equals.
		/// </summary>
		public static bool operator ==(PgpKey left, PgpKey right)
		{
			return Equals(left, right);
		}

		public static bool operator !=(PgpKey left, PgpKey right)
		{
			return Equals(left, right) == false;
		}

		private void Initialize([NotNull] TElPGPKeyring keyring)
		{
			if (keyring == null) throw new ArgumentNullException(nameof(keyring));
			// An empty keyring yields PgpKeyDescription.Empty; otherwise only the first public key
			// is described, and "private key available" means the keyring has any secret key.
			KeyInfo = keyring.PublicCount == 0 ? PgpKeyDescription.Empty : CreateKeyInfo(keyring.GetPublicKeys(0), keyring.SecretCount > 0);
		}

		[NotNull]
		private static PgpKeyDescription CreateKeyInfo([NotNull] TElPGPPublicKey key, bool isPrivateKeyAvailable)
		{
			if (key == null) throw new ArgumentNullException(nameof(key));

			// The primary key is inserted at index 0 below, so subkeys end up after it in keyring
			// order.
			List<PgpSubkeyDescription> subkeys = Enumerable.Range(0, key.SubkeyCount)
				.Select(index => LoadSubkeyInfo(key.GetSubkeys(index))).ToList();

			PgpKeyAlgorithm algorithm = GetPgpKeyAlgorithm(key.PublicKeyAlgorithm, out bool canSign, out bool canEncrypt);
			subkeys.Insert(0, new PgpSubkeyDescription(algorithm, canSign, canEncrypt, key.BitsInKey, key.Enabled, key.Revoked, key.KeyID().ToHexString()));

			// Collects the signer key IDs of every signature on every user ID, with duplicates
			// removed; a key signed twice by the same signer contributes one footprint.
			IEnumerable<string> signerFootprints = Enumerable.Range(0, key.UserIDCount)
				.Select(i => new { i, id = key.GetUserID(i) })
				.SelectMany(user => Enumerable.Range(0, ((TElPGPCustomUser)user.id).SignatureCount), (user, j) => new { user, j })
				.Select(entry => new { entry, signature = ((TElPGPCustomUser)entry.user.id).GetSignatures(entry.j) })
				.Select(entry => entry.signature.SignerKeyID().ToHexString())
				.Distinct();

			DateTime keyTimestamp = key.Timestamp.ToLocalTime();
			// User ID 0 becomes the primary identity; user IDs 1 onwards become the additional
			// identities passed below.
			EmailAddressWithDisplayName primaryIdentity = EmailAddressWithDisplayName.Parse(key.GetUserID(0).Name);
			return new PgpKeyDescription(primaryIdentity,
				key.KeyFP().ToHexString(), isPrivateKeyAvailable, keyTimestamp, key.Expires == 0 ? (DateTime?)null : keyTimestamp.AddDays(key.Expires),
				subkeys, Enumerable.Range(1, key.UserIDCount - 1).Select(i => EmailAddressWithDisplayName.Parse(key.GetUserID(i).Name)), signerFootprints);
		}

		[NotNull]
		private static PgpSubkeyDescription LoadSubkeyInfo(TElPGPCustomPublicKey subkey)
		{
			return new PgpSubkeyDescription(GetPgpKeyAlgorithm(subkey.PublicKeyAlgorithm, out bool canSign, out bool canEncrypt),
				canSign, canEncrypt, subkey.BitsInKey, subkey.Enabled, subkey.Revoked, subkey.KeyID().ToHexString());
		}

		/// <summary>
		/// Maps the numeric algorithm identifier to a family plus capabilities: 17 maps to DSA
		/// (sign only), 20 to ElGamal (sign and encrypt), 16 to ElGamal (encrypt only), 1 to RSA
		/// (both), 2 to RSA (encrypt only) and 3 to RSA (sign only). Any other value throws, which
		/// makes loading a key with such a key or subkey fail in CreateKeyInfo.
		/// </summary>
		private static PgpKeyAlgorithm GetPgpKeyAlgorithm(int publicKeyAlgorithm, out bool canSign, out bool canEncrypt)
		{
			switch (publicKeyAlgorithm)
			{
				case 17:
					canSign = true;
					canEncrypt = false;
					return PgpKeyAlgorithm.DSA;
				case 20:
					canSign = true;
					canEncrypt = true;
					return PgpKeyAlgorithm.ElGamal;
				case 16:
					canSign = false;
					canEncrypt = true;
					return PgpKeyAlgorithm.ElGamal;
				case 1:
					canSign = true;
					canEncrypt = true;
					return PgpKeyAlgorithm.RSA;
				case 2:
					canSign = false;
					canEncrypt = true;
					return PgpKeyAlgorithm.RSA;
				case 3:
					canSign = true;
					canEncrypt = false;
					return PgpKeyAlgorithm.RSA;
				default:
					throw new NotSupportedException($"The encryption algorithm {publicKeyAlgorithm} is not supported.");
			}
		}

		public byte[] SerializedPublicKey { get; private set; }

		public byte[] SerializedPrivateKey { get; private set; }

		/// <summary>
		/// Carries only the public key bytes, keyed by the fingerprint.
		/// </summary>
		public SerializedKeyEntry ToSerializedCertificateEntry()
		{
			return new SerializedKeyEntry
			{
				Thumbprint = KeyInfo.Footprint,
				Key = SerializedPublicKey,
				LoadResult = CertificateLoadResult.Loaded,
				KeyType = KeyType.PGP
			};
		}

		/// <summary>
		/// Syncs user IDs 1 onwards with the given identities, matched by address. Identities
		/// present on both sides are left alone, existing ones not in the list are removed, and new
		/// ones are appended. The primary identity at index 0 is never touched.
		/// </summary>
		public void ReplaceAdditionalIdentities([NotNull] IEnumerable<EmailAddressWithDisplayName> identities)
		{
			if (identities == null) throw new ArgumentNullException(nameof(identities));

			using (TElPGPKeyring keyring = Load(SerializedPublicKey, SerializedPrivateKey))
			{
				TElPGPPublicKey key = keyring.GetPublicKeys(0);

				foreach (var change in identities
					.FullOuterJoin(Enumerable.Range(1, key.UserIDCount - 1).Select(i => new { Index = i, Address = EmailAddressWithDisplayName.Parse(key.GetUserID(i).Name) }),
							   e => e,
							   e => e.Address,
							   null)
					.OrderByDescending(change => change.Item2?.Index ?? 0))
				{
					if (change.Item1 == null && change.Item2 != null)
					{
						key.RemoveUserID(change.Item2.Index);
					}
					else if (change.Item1 != null && change.Item2 == null)
					{
						key.AddUserID(new TElPGPUserID { Name = change.Item1.ToString() });
					}
				}

				// Both steps are needed: Save refreshes the bytes, and Initialize refreshes
				// KeyInfo.Identities from the changed keyring.
				Save(keyring);

				Initialize(keyring);
			}
		}

		/// <summary>
		/// The secure data service supplies the password, and Export uses it to protect the private
		/// keys. The result is written as version 2 followed by the public buffer and the secret
		/// buffer.
		/// </summary>
		public byte[] SerializeToDatabase([NotNull] ISecureDataService secureDataService)
		{
			if (secureDataService == null) throw new ArgumentNullException(nameof(secureDataService));

			SerializedPgpKey data = secureDataService.Protect(password =>
				PgpKey.Export(new[] { this }, KeyExportOption.PublicKeyAndPrivateKeyIfAvailable, password));

			MemoryStream target = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(target);
			writer.WriteVersion(2);
			writer.WriteBuffer(data.PublicKey);
			// A key without a private part is stored as an empty buffer, which ParseFromDatabase
			// turns back into null.
			writer.WriteBuffer(data.SecretKey ?? new byte[0]);
			writer.Flush();

			return target.ToArray();
		}

		public static PgpKey FromSerializedPgpKey(SerializedPgpKey key, string encryptionKey = null)
		{
			return new PgpKey(key.PublicKey, key.SecretKey, encryptionKey);
		}

		public static PgpKey ParseFromDatabase(byte[] buffer, [NotNull] ISecureDataService secureDataService)
		{
			if (secureDataService == null) throw new ArgumentNullException(nameof(secureDataService));

			// Read as new format - may be the old one after update
			BinaryReader reader = new BinaryReader(new MemoryStream(buffer));
			// Data without a version 2 header is read from the start as two buffers with no
			// version prefix.
			if (reader.ReadVersion() != 2)
			{
				// Create new reader to rewind.
				reader = new BinaryReader(new MemoryStream(buffer));
			}

			byte[] publicKey = reader.ReadBuffer();
			byte[] privateKey = reader.ReadBuffer();

			// The password from the secure data service unlocks the private keys, and the
			// constructor stores them unprotected.
			return secureDataService.Unprotect(s => new PgpKey(publicKey, privateKey.Length != 0 ? privateKey : null, s));
		}

		public static PgpKey Create(PgpKeyCreationInfo info)
		{
			TElPGPKeyring createdKeyring = new TElPGPKeyring { SaveSecretKeySignatures = true };
			TElPGPSecretKey secretKey = new TElPGPSecretKey();
			// Fractional days are truncated, e.g. a ValidTo 30.6 days ahead gives 30. No ValidTo
			// gives 0, which CreateKeyInfo reads as no expiry.
			int validDays = (int)(info.ValidTo.HasValue ? (info.ValidTo.Value - DateTime.Now).TotalDays : 0);
			string address = info.MailAddress.ToString();

			// Adds symmetric and hash algorithm preference subpackets to self-signatures on user
			// IDs made while generating the key.
			secretKey.OnBeforeSign += (sender, signature, subject) =>
			{
				if (subject is TElPGPUserID)
				{
					int extensionId = signature.AddExtension(TSBPGPSignatureExtension.seExtPreferredSymmetricAlgorithms, true, false);
					TElPGPPreferredSymmetricAlgorithmsSignatureSubpacket extension = (TElPGPPreferredSymmetricAlgorithmsSignatureSubpacket)signature.GetExtensions(extensionId);
					extension.PreferredCount = 4;
					extension.SetPreferred(0, 9); // AES-256
					extension.SetPreferred(1, 8); // AES-192
					extension.SetPreferred(2, 7); // AES-128
					extension.SetPreferred(3, 2); // Triple DES

					extensionId = signature.AddExtension(TSBPGPSignatureExtension.seExtPreferredHashAlgorithms, true, false);
					TElPGPPreferredHashAlgorithmsSignatureSubpacket extension1 = (TElPGPPreferredHashAlgorithmsSignatureSubpacket)signature.GetExtensions(extensionId);
					extension1.PreferredCount = 5;
					extension1.SetPreferred(0, 8); // SHA-256
					extension1.SetPreferred(1, 9); // SHA-384
					extension1.SetPreferred(2, 10); // SHA-512
					extension1.SetPreferred(3, 11); // SHA-224
					extension1.SetPreferred(4, 2); // SHA-1
				}
			};

			// RSA is generated as a single key, while DSA and ElGamal primaries get a separate
			// subkey of SubkeyAlgorithm and SubkeyLength.
			if (info.KeyAlgorithm == PgpKeyAlgorithm.RSA)
			{
				secretKey.Generate(null, info.KeyLength, GetAlgorithm(info.KeyAlgorithm), address, false, validDays);
			}
			else
			{
				secretKey.Generate(null, info.KeyLength, GetAlgorithm(info.KeyAlgorithm),
							   info.SubkeyLength, GetAlgorithm(info.SubkeyAlgorithm), address, validDays);
			}

			createdKeyring.AddSecretKey(secretKey);

			PgpKey result = new PgpKey(createdKeyring);
			// Signing happens after construction, so it updates the result's serialized bytes
			// through Sign.
			info.SigningKey?.Sign(result);

			return result;
		}

		/// <summary>
		/// Inverse of GetPgpKeyAlgorithm for the families it returns; ElGamal is always generated
		/// as 16, the encrypt-only identifier.
		/// </summary>
		private static int GetAlgorithm(PgpKeyAlgorithm keyAlgorithm)
		{
			switch (keyAlgorithm)
			{
				case PgpKeyAlgorithm.DSA:
					return 17;
				case PgpKeyAlgorithm.ElGamal:
					return 16;
				case PgpKeyAlgorithm.RSA:
					return 1;
				default:
					throw new InvalidEnumArgumentException(nameof(keyAlgorithm), (int)keyAlgorithm, typeof(PgpKeyAlgorithm));
			}
		}

		public static SerializedPgpKey Export(IEnumerable<IPgpKey> keys, KeyExportOption keyExportOption, string password)
		{
			TElPGPKeyring resultKeyRing = new TElPGPKeyring { SaveSecretKeySignatures = true, WriteTrust = false };
			// The keys are enumerated again by Count and First below, so Execute's result replaces
			// the original sequence first.
			keys = keys.Execute();

			foreach (IPgpKey pgpKey in keys)
			{
				MemoryStream publicKeyBuffer = new MemoryStream(pgpKey.SerializedPublicKey);
				MemoryStream privateKeyBuffer = keyExportOption == KeyExportOption.PublicKeyAndPrivateKeyIfAvailable && pgpKey.SerializedPrivateKey != null
					? new MemoryStream(pgpKey.SerializedPrivateKey)
					: null;

				// All keys are loaded into one keyring, so the output holds every exported key.
				resultKeyRing.Load(publicKeyBuffer, privateKeyBuffer, false);

				// Without a password, private keys are exported in whatever protection state they
				// were loaded with.
				if (password.IsNotNullOrEmpty())
				{
					foreach (TElPGPSecretKey privateKey in Enumerable.Range(0, resultKeyRing.SecretCount)
						.Select(resultKeyRing.GetSecretKeys))
					{
						if (privateKey.PassphraseValid() == false)
						{
							privateKey.Passphrase = password;

							if (privateKey.PassphraseValid() == false)
							{
								throw new InvalidOperationException(
									$"Neither the old password nor the new password is valid for the PGP key for the mail address {pgpKey.KeyInfo.Identity} (footprint {pgpKey.KeyInfo.Footprint})");
							}
						}

						// Private keys that this password or an earlier passphrase unlocks are
						// then protected with the given password.
						privateKey.ChangePassphrase(password, TSBPGPProtectionType.ptHigh);

						foreach (TElPGPSecretSubkey subKey in Enumerable.Range(0, privateKey.SubkeyCount)
							.Select(privateKey.GetSubkeys))
						{
							if (subKey.PassphraseValid() == false)
							{
								subKey.Passphrase = password;

								if (subKey.PassphraseValid() == false)
								{
									throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
										"Neither the old password nor the new password is valid for the PGP key for the mail address {0} (footprint {1})", pgpKey.KeyInfo.Identity, pgpKey.KeyInfo.Footprint));
								}
							}

							subKey.ChangePassphrase(password, TSBPGPProtectionType.ptHigh);
						}
					}
				}
			}

			MemoryStream resultPublicKeyRingBuffer = new MemoryStream();
			// A private output buffer exists only for the PublicKeyAndPrivateKeyIfAvailable
			// option; otherwise SecretKey in the result is null.
			MemoryStream resultPrivateKeyRingBuffer =
				keyExportOption == KeyExportOption.PublicKeyAndPrivateKeyIfAvailable ? new MemoryStream() : null;

			resultKeyRing.ArmorHeaders.Clear();
			Version version = (Assembly.GetEntryAssembly() ?? typeof(PgpKey).Assembly).GetName().Version;
			// Replaces any armor headers with one Version header built from the entry assembly's
			// (in a process without one, such as a web application, this library's) major and minor
			// version, e.g. "Version: EvdaDor 7.3".
			resultKeyRing.ArmorHeaders.Add(string.Format("Version: EvdaDor {0}.{1}", version.Major, version.Minor));

			resultKeyRing.Save(resultPublicKeyRingBuffer, resultPrivateKeyRingBuffer, true);

			EmailAddressWithDisplayName address = null;
			string footprint = null;

			// Footprint and address identify the export only when it holds exactly one key; for
			// several keys both stay null.
			if (keys.Count() == 1)
			{
				var key = keys.First();
				address = key.KeyInfo.Identity;
				footprint = key.KeyInfo.Footprint;
			}

			return new SerializedPgpKey(
				resultPublicKeyRingBuffer.ToArray(),
				resultPrivateKeyRingBuffer?.ToArray(),
				footprint,
				address);
		}
	}
}
