using System;
using System.IO;
using JetBrains.Annotations;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace Brarebex.Asn1.Primitives
{
	/// <summary>
	/// Represents a SubjectPublicKeyInfo structure (RFC 5280, section 4.1.2.7).
	/// </summary>
	public sealed class Asn1PublicKeyInfo
	{
		private readonly byte[] _PublicKey;

		/// <summary>
		/// Reads the DER encoded structure from the current position of the reader.
		/// </summary>
		/// <exception cref="IOException">The data is not DER encoded.</exception>
		/// <exception cref="ArgumentException">The data is not a SubjectPublicKeyInfo structure.</exception>
		public Asn1PublicKeyInfo([NotNull] BinaryReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException(nameof(reader));
			}

			// The algorithm identifier is not checked; the caller knows the key type from its context.
			_PublicKey = SubjectPublicKeyInfo.GetInstance(Asn1Object.FromStream(reader.BaseStream)).PublicKey.GetOctets();
		}

		/// <summary>
		/// Gets the DER encoding of the key itself (the subjectPublicKey bit string); for RSA an
		/// RSAPublicKey structure.
		/// </summary>
		public byte[] GetPublicKey()
		{
			return (byte[])_PublicKey.Clone();
		}
	}
}
