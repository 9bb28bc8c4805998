using System;
using System.IO;
using System.Security.Cryptography;
using JetBrains.Annotations;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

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
		/// <exception cref="IOException">The data is not DER encoded.</exception>
		/// <exception cref="ArgumentException">The data is not an RSAPublicKey structure.</exception>
		public Asn1RsaPublicKey([NotNull] BinaryReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException(nameof(reader));
			}

			var key = RsaPublicKeyStructure.GetInstance(Asn1Object.FromStream(reader.BaseStream));
			_Modulus = key.Modulus.ToByteArrayUnsigned();
			_Exponent = key.PublicExponent.ToByteArrayUnsigned();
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
