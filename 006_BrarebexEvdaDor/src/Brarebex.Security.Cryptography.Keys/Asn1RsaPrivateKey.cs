using System;
using System.IO;
using System.Security.Cryptography;
using JetBrains.Annotations;
using Brarebex.Asn1;

namespace Brarebex.Security.Cryptography.Keys
{
	/// <summary>
	/// Represents an RSAPrivateKey structure (RFC 8017, appendix A.1.2).
	/// </summary>
	public sealed class Asn1RsaPrivateKey
	{
		private readonly byte[] _Modulus;
		private readonly byte[] _PublicExponent;
		private readonly byte[] _PrivateExponent;
		private readonly byte[] _Prime1;
		private readonly byte[] _Prime2;
		private readonly byte[] _Exponent1;
		private readonly byte[] _Exponent2;
		private readonly byte[] _Coefficient;

		/// <summary>
		/// Reads the DER encoded structure from the current position of the reader. A PKCS#8
		/// PrivateKeyInfo structure (RFC 5208) that wraps an RSAPrivateKey is accepted as well.
		/// </summary>
		/// <exception cref="InvalidDataException">The data is not an RSA private key.</exception>
		public Asn1RsaPrivateKey([NotNull] BinaryReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException(nameof(reader));
			}

			using (var contents = DerReader.ReadSequence(reader))
			{
				DerReader.ReadUnsignedInteger(contents);
				if (DerReader.PeekTag(contents) == DerReader.SequenceTag)
				{
					// PrivateKeyInfo: version, algorithm identifier, then the RSAPrivateKey in an OCTET STRING.
					DerReader.ReadElement(contents, DerReader.SequenceTag);
					using (var inner = new BinaryReader(new MemoryStream(DerReader.ReadElement(contents, DerReader.OctetStringTag), false)))
					using (var key = DerReader.ReadSequence(inner))
					{
						DerReader.ReadUnsignedInteger(key);
						ReadKey(key, out _Modulus, out _PublicExponent, out _PrivateExponent, out _Prime1, out _Prime2, out _Exponent1, out _Exponent2, out _Coefficient);
					}
				}
				else
				{
					ReadKey(contents, out _Modulus, out _PublicExponent, out _PrivateExponent, out _Prime1, out _Prime2, out _Exponent1, out _Exponent2, out _Coefficient);
				}
			}
		}

		private static void ReadKey(BinaryReader reader, out byte[] modulus, out byte[] publicExponent, out byte[] privateExponent,
			out byte[] prime1, out byte[] prime2, out byte[] exponent1, out byte[] exponent2, out byte[] coefficient)
		{
			modulus = DerReader.ReadUnsignedInteger(reader);
			publicExponent = DerReader.ReadUnsignedInteger(reader);
			privateExponent = DerReader.ReadUnsignedInteger(reader);
			prime1 = DerReader.ReadUnsignedInteger(reader);
			prime2 = DerReader.ReadUnsignedInteger(reader);
			exponent1 = DerReader.ReadUnsignedInteger(reader);
			exponent2 = DerReader.ReadUnsignedInteger(reader);
			coefficient = DerReader.ReadUnsignedInteger(reader);
		}

		/// <summary>
		/// Gets the key as <see cref="RSAParameters" /> for <see cref="RSA.ImportParameters" />. The
		/// private values are padded to the lengths the platform expects: D to the length of the
		/// modulus, the CRT values to half of it.
		/// </summary>
		public RSAParameters GetRsaParameters()
		{
			var modulusLength = _Modulus.Length;
			var halfLength = (modulusLength + 1) / 2;
			return new RSAParameters
			{
				Modulus = (byte[])_Modulus.Clone(),
				Exponent = (byte[])_PublicExponent.Clone(),
				D = PadLeft(_PrivateExponent, modulusLength),
				P = PadLeft(_Prime1, halfLength),
				Q = PadLeft(_Prime2, halfLength),
				DP = PadLeft(_Exponent1, halfLength),
				DQ = PadLeft(_Exponent2, halfLength),
				InverseQ = PadLeft(_Coefficient, halfLength)
			};
		}

		private static byte[] PadLeft(byte[] value, int length)
		{
			if (value.Length >= length)
			{
				return (byte[])value.Clone();
			}

			var result = new byte[length];
			Buffer.BlockCopy(value, 0, result, length - value.Length, value.Length);
			return result;
		}
	}
}
