using System;
using System.IO;
using System.Security.Cryptography;
using JetBrains.Annotations;
using Brarebex.Asn1;

namespace Brarebex.Security.Cryptography.Keys
{
	/// <summary>
	/// Represents an RSAPublicKey structure (RFC 8017, appendix A.1.1).
	/// </summary>
	public sealed class Asn1RsaPublicKey
	{
		private readonly byte[] _Modulus;
		private readonly byte[] _Exponent;

		/// <summary>
		/// Reads the DER encoded structure from the current position of the reader.
		/// </summary>
		/// <exception cref="InvalidDataException">The data is not an RSAPublicKey structure.</exception>
		public Asn1RsaPublicKey([NotNull] BinaryReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException(nameof(reader));
			}

			using (var contents = DerReader.ReadSequence(reader))
			{
				_Modulus = DerReader.ReadUnsignedInteger(contents);
				_Exponent = DerReader.ReadUnsignedInteger(contents);
			}
		}

		/// <summary>
		/// Creates an <see cref="RSA" /> instance that holds this key. The caller disposes it.
		/// </summary>
		public RSA ToRsa()
		{
			var rsa = RSA.Create();
			try
			{
				rsa.ImportParameters(new RSAParameters
				{
					Modulus = (byte[])_Modulus.Clone(),
					Exponent = (byte[])_Exponent.Clone()
				});
				return rsa;
			}
			catch
			{
				rsa.Dispose();
				throw;
			}
		}
	}
}
