using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

using JetBrains.Annotations;

namespace Brarebex.Security.Cryptography.Keys
{
	/// <summary>
	/// An X.500 distinguished name held in its DER encoding (the Name structure of RFC 5280). Two
	/// names are equal when their encodings are equal byte for byte, as CMS requires when it matches
	/// the issuer of a recipient or signer certificate.
	/// </summary>
	[Serializable]
	public sealed class Asn1X500DistinguishedName : IEquatable<Asn1X500DistinguishedName>
	{
		private readonly byte[] _RawData;

		/// <summary>
		/// Initializes a new instance from the DER encoding of a name.
		/// </summary>
		public Asn1X500DistinguishedName([NotNull] byte[] rawData)
		{
			if (rawData == null)
			{
				throw new ArgumentNullException(nameof(rawData));
			}

			_RawData = (byte[])rawData.Clone();
		}

		/// <summary>
		/// Gets a copy of the DER encoding.
		/// </summary>
		[NotNull]
		public byte[] RawData => (byte[])_RawData.Clone();

		/// <summary>
		/// Gets the name in the form "CN=..., O=...".
		/// </summary>
		public string Name => ToX500DistinguishedName().Name;

		[NotNull]
		public static Asn1X500DistinguishedName FromX500DistinguishedName([NotNull] X500DistinguishedName name)
		{
			if (name == null)
			{
				throw new ArgumentNullException(nameof(name));
			}

			return new Asn1X500DistinguishedName(name.RawData);
		}

		[NotNull]
		public X500DistinguishedName ToX500DistinguishedName()
		{
			return new X500DistinguishedName(_RawData);
		}

		public bool Equals(Asn1X500DistinguishedName other)
		{
			return !(other is null) && _RawData.SequenceEqual(other._RawData);
		}

		public override bool Equals(object obj) => Equals(obj as Asn1X500DistinguishedName);

		/// <summary>
		/// Compares the encodings byte for byte, as <see cref="Equals(Asn1X500DistinguishedName)"/>.
		/// </summary>
		public bool IsEqualTo(Asn1X500DistinguishedName other) => Equals(other);

		public override int GetHashCode()
		{
			unchecked
			{
				int hash = 17;
				foreach (byte b in _RawData)
				{
					hash = hash * 31 + b;
				}

				return hash;
			}
		}

		public override string ToString() => Name;
	}
}
