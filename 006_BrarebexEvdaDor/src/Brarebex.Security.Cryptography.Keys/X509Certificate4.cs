using System;

using JetBrains.Annotations;

using Org.BouncyCastle.Asn1.X509;

namespace Brarebex.Security.Cryptography.Keys
{
	/// <summary>
	/// An X.509 certificate read from its DER encoding (RFC 5280, section 4.1) without the
	/// platform's certificate API, so it also serves where only the encoded parts are needed, such
	/// as the issuer and serial number of a CMS recipient.
	/// </summary>
	[Serializable]
	public sealed class X509Certificate4
	{
		private readonly byte[] _SerialNumber;
		private readonly byte[] _Signature;

		private X509Certificate4(int version, byte[] serialNumber, Asn1AlgorithmIdentifier signatureAlgorithm,
			Asn1X500DistinguishedName issuerName, Asn1X500DistinguishedName subjectName, byte[] signature)
		{
			Version = version;
			_SerialNumber = serialNumber;
			SignatureAlgorithm = signatureAlgorithm;
			IssuerName = issuerName;
			SubjectName = subjectName;
			_Signature = signature;
		}

		/// <summary>
		/// Gets the version: 1, 2 or 3.
		/// </summary>
		public int Version { get; }

		/// <summary>
		/// Gets the signature algorithm named in the certificate.
		/// </summary>
		[NotNull]
		public Asn1AlgorithmIdentifier SignatureAlgorithm { get; }

		[NotNull]
		public Asn1X500DistinguishedName IssuerName { get; }

		[NotNull]
		public Asn1X500DistinguishedName SubjectName { get; }

		/// <summary>
		/// Gets the serial number as upper-case hex string, without leading zero bytes.
		/// </summary>
		[NotNull]
		public string SerialNumber => _SerialNumber.ToHexString();

		/// <summary>
		/// Gets the signature of the issuer over the certificate.
		/// </summary>
		[NotNull]
		public byte[] GetSignature() => (byte[])_Signature.Clone();

		/// <summary>
		/// Reads a certificate from its DER encoding.
		/// </summary>
		/// <exception cref="ArgumentException">The data is not a DER encoded certificate.</exception>
		/// <exception cref="InvalidOperationException">The data is DER of another type than SEQUENCE.</exception>
		[NotNull]
		public static X509Certificate4 FromRawData([NotNull] byte[] rawData)
		{
			if (rawData == null)
			{
				throw new ArgumentNullException(nameof(rawData));
			}

			var certificate = X509CertificateStructure.GetInstance(rawData);
			// ToByteArrayUnsigned gives no bytes for zero, whose serial number is "00".
			byte[] serialNumber = certificate.SerialNumber.PositiveValue.ToByteArrayUnsigned();
			// GetEncoded, not GetDerEncoded: the names keep the bytes of the certificate, whose
			// attributes in a set need not be in the sorted DER order.
			return new X509Certificate4(certificate.Version, serialNumber.Length == 0 ? new byte[1] : serialNumber,
				Asn1AlgorithmIdentifier.Decode(certificate.SignatureAlgorithm.GetEncoded()),
				new Asn1X500DistinguishedName(certificate.Issuer.GetEncoded()), new Asn1X500DistinguishedName(certificate.Subject.GetEncoded()),
				certificate.GetSignatureOctets());
		}

		public override string ToString() => SubjectName.Name;
	}
}
