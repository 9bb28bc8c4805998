using System;
using System.IO;
using JetBrains.Annotations;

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
		/// <exception cref="InvalidDataException">The data is not a SubjectPublicKeyInfo structure.</exception>
		public Asn1PublicKeyInfo([NotNull] BinaryReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException(nameof(reader));
			}

			using (var contents = DerReader.ReadSequence(reader))
			{
				// The algorithm identifier is skipped; the caller knows the key type from its context.
				DerReader.ReadElement(contents, DerReader.SequenceTag);
				_PublicKey = DerReader.ReadOctetAlignedBitString(contents);
			}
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
