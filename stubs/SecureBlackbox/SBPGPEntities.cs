// Replaces SecureBlackbox's OpenPGP classes (here: the SBPGPEntities users, signatures and signature subpackets) and hands
// the work on to BouncyCastle's OpenPGP classes.
using System;
using System.Collections.Generic;

using Org.BouncyCastle.Bcpg.OpenPgp;

using SBPGPConstants;
using SBPGPUtils;

namespace SBPGPEntities
{
	/// <summary>
	/// A user of a key with the signatures that certify it.
	/// </summary>
	public class TElPGPCustomUser
	{
		private readonly List<TElPGPSignature> _Signatures = new List<TElPGPSignature>();

		public int SignatureCount => _Signatures.Count;

		public TElPGPSignature GetSignatures(int index)
		{
			return _Signatures[index];
		}

		/// <summary>
		/// Adds a signature made with <c>TElPGPSecretKey.Sign</c> (or read from a keyring).
		/// </summary>
		public void AddSignature(TElPGPSignature signature)
		{
			if (signature?.Signature == null) throw new ArgumentException("The signature has not been made.", nameof(signature));
			_Signatures.Add(signature);
		}
	}

	/// <summary>
	/// A user id (usually "Name &lt;address&gt;") of a key.
	/// </summary>
	public class TElPGPUserID : TElPGPCustomUser
	{
		public string Name { get; set; }

		internal byte[] RawName => PGPUtils.StringToUserID(Name);
	}

	/// <summary>
	/// A signature. Before it is made it collects the subpackets (extensions) it is to carry; once made it holds
	/// BouncyCastle's signature.
	/// </summary>
	public class TElPGPSignature
	{
		private readonly List<TElPGPSignatureSubpacket> _Extensions = new List<TElPGPSignatureSubpacket>();

		internal PgpSignature Signature { get; set; }

		/// <summary>
		/// The key id of the key that made the signature.
		/// </summary>
		public byte[] SignerKeyID()
		{
			if (Signature == null) throw new InvalidOperationException("The signature has not been made.");
			return PGPUtils.KeyIDToBytes(Signature.KeyId);
		}

		/// <summary>
		/// Adds a subpacket of the given kind; returns its index for <see cref="GetExtensions"/>.
		/// </summary>
		public int AddExtension(TSBPGPSignatureExtension extension, bool hashed, bool critical)
		{
			TElPGPSignatureSubpacket subpacket;
			switch (extension)
			{
				case TSBPGPSignatureExtension.seExtPreferredSymmetricAlgorithms:
					subpacket = new TElPGPPreferredSymmetricAlgorithmsSignatureSubpacket();
					break;
				case TSBPGPSignatureExtension.seExtPreferredHashAlgorithms:
					subpacket = new TElPGPPreferredHashAlgorithmsSignatureSubpacket();
					break;
				default:
					throw new NotSupportedException($"The signature extension {extension} is not supported.");
			}

			subpacket.Hashed = hashed;
			subpacket.Critical = critical;
			_Extensions.Add(subpacket);
			return _Extensions.Count - 1;
		}

		public TElPGPSignatureSubpacket GetExtensions(int index)
		{
			return _Extensions[index];
		}

		/// <summary>
		/// Puts the collected subpackets into the hashed or unhashed area of the signature to be made.
		/// </summary>
		internal void AddSubpackets(PgpSignatureSubpacketGenerator hashed, PgpSignatureSubpacketGenerator unhashed)
		{
			foreach (TElPGPSignatureSubpacket extension in _Extensions)
			{
				extension.AddTo(extension.Hashed ? hashed : unhashed);
			}
		}
	}

	/// <summary>
	/// A signature subpacket to be written into a signature.
	/// </summary>
	public abstract class TElPGPSignatureSubpacket
	{
		public bool Hashed { get; set; }

		public bool Critical { get; set; }

		internal abstract void AddTo(PgpSignatureSubpacketGenerator generator);
	}

	/// <summary>
	/// A list of algorithm ids in the order of preference.
	/// </summary>
	public abstract class TElPGPPreferredAlgorithmsSignatureSubpacket : TElPGPSignatureSubpacket
	{
		private int[] _Preferred = new int[0];

		public int PreferredCount
		{
			get => _Preferred.Length;
			set => Array.Resize(ref _Preferred, value);
		}

		public void SetPreferred(int index, int algorithm)
		{
			_Preferred[index] = algorithm;
		}

		protected int[] Preferred => (int[])_Preferred.Clone();
	}

	/// <summary>
	/// The symmetric algorithms the key holder prefers (subpacket 11).
	/// </summary>
	public class TElPGPPreferredSymmetricAlgorithmsSignatureSubpacket : TElPGPPreferredAlgorithmsSignatureSubpacket
	{
		internal override void AddTo(PgpSignatureSubpacketGenerator generator)
		{
			generator.SetPreferredSymmetricAlgorithms(Critical, Preferred);
		}
	}

	/// <summary>
	/// The hash algorithms the key holder prefers (subpacket 21).
	/// </summary>
	public class TElPGPPreferredHashAlgorithmsSignatureSubpacket : TElPGPPreferredAlgorithmsSignatureSubpacket
	{
		internal override void AddTo(PgpSignatureSubpacketGenerator generator)
		{
			generator.SetPreferredHashAlgorithms(Critical, Preferred);
		}
	}
}
