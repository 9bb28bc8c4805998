using System;
using System.Security.Cryptography;

using JetBrains.Annotations;

namespace Brarebex.Security.Cryptography.Keys
{
	/// <summary>
	/// The algorithm identifier with which the content encryption key is encrypted for an RSA
	/// recipient: RSAES-PKCS1-v1_5 or RSAES-OAEP (RFC 8017, RFC 3560).
	/// </summary>
	[Serializable]
	public sealed class RsaEncryptionIdentifier : Asn1AlgorithmIdentifier
	{
		private const string RsaEncryptionOid = "1.2.840.113549.1.1.1";
		private const string RsaOaepOid = "1.2.840.113549.1.1.7";

		/// <summary>
		/// The DER encoding of NULL, the parameters of rsaEncryption.
		/// </summary>
		private static readonly byte[] NullParameters = { 0x05, 0x00 };

		/// <summary>
		/// RSAES-OAEP-params with all fields at their defaults (SHA-1, MGF1 with SHA-1, empty label).
		/// </summary>
		private static readonly byte[] OaepSha1Parameters = { 0x30, 0x00 };

		/// <summary>
		/// RSAES-OAEP-params with SHA-256 as hash and MGF1 with SHA-256 as mask generation function.
		/// </summary>
		private static readonly byte[] OaepSha256Parameters =
		{
			0x30, 0x2F,
			0xA0, 0x0F, 0x30, 0x0D, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x01, 0x05, 0x00,
			0xA1, 0x1C, 0x30, 0x1A, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x08,
			0x30, 0x0D, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x01, 0x05, 0x00
		};

		/// <summary>
		/// RSAES-PKCS1-v1_5, understood by every S/MIME client.
		/// </summary>
		public static readonly RsaEncryptionIdentifier Pkcs1 = new RsaEncryptionIdentifier(RsaEncryptionOid, NullParameters, RSAEncryptionPadding.Pkcs1);

		/// <summary>
		/// RSAES-OAEP with SHA-1.
		/// </summary>
		public static readonly RsaEncryptionIdentifier OaepSha1 = new RsaEncryptionIdentifier(RsaOaepOid, OaepSha1Parameters, RSAEncryptionPadding.OaepSHA1);

		/// <summary>
		/// RSAES-OAEP with SHA-256.
		/// </summary>
		public static readonly RsaEncryptionIdentifier OaepSha256 = new RsaEncryptionIdentifier(RsaOaepOid, OaepSha256Parameters, RSAEncryptionPadding.OaepSHA256);

		private RsaEncryptionIdentifier(string oid, byte[] parameters, RSAEncryptionPadding padding)
			: base(oid, parameters)
		{
			Padding = padding;
		}

		/// <summary>
		/// Gets the padding to pass to <see cref="RSA.Encrypt"/> and <see cref="RSA.Decrypt"/>.
		/// </summary>
		[NotNull]
		public RSAEncryptionPadding Padding { get; }
	}
}
