using System;
using System.IO;
using System.Linq;

using JetBrains.Annotations;

using Brarebex.Asn1;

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
		private const byte ExplicitVersionTag = 0xA0;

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
		/// <exception cref="InvalidDataException">The data is not a DER encoded certificate.</exception>
		[NotNull]
		public static X509Certificate4 FromRawData([NotNull] byte[] rawData)
		{
			if (rawData == null)
			{
				throw new ArgumentNullException(nameof(rawData));
			}

			using (var reader = new BinaryReader(new MemoryStream(rawData, false)))
			using (var certificate = DerReader.ReadSequence(reader))
			using (var tbsCertificate = DerReader.ReadSequence(certificate))
			{
				int version = 1;
				if (DerReader.PeekTag(tbsCertificate) == ExplicitVersionTag)
				{
					using (var versionReader = new BinaryReader(new MemoryStream(DerReader.ReadElement(tbsCertificate, ExplicitVersionTag), false)))
					{
						byte[] versionBytes = DerReader.ReadUnsignedInteger(versionReader);
						version = versionBytes.Aggregate(0, (value, b) => (value << 8) | b) + 1;
					}
				}

				byte[] serialNumber = DerReader.ReadUnsignedInteger(tbsCertificate);
				DerReader.ReadElement(tbsCertificate, DerReader.SequenceTag);
				var issuer = new Asn1X500DistinguishedName(Encode(DerReader.SequenceTag, DerReader.ReadElement(tbsCertificate, DerReader.SequenceTag)));
				DerReader.ReadElement(tbsCertificate, DerReader.SequenceTag);
				var subject = new Asn1X500DistinguishedName(Encode(DerReader.SequenceTag, DerReader.ReadElement(tbsCertificate, DerReader.SequenceTag)));

				var signatureAlgorithm = Asn1AlgorithmIdentifier.Decode(Encode(DerReader.SequenceTag, DerReader.ReadElement(certificate, DerReader.SequenceTag)));
				byte[] signature = DerReader.ReadOctetAlignedBitString(certificate);

				return new X509Certificate4(version, serialNumber, signatureAlgorithm, issuer, subject, signature);
			}
		}

		/// <summary>
		/// Puts tag and length in front of the contents that <see cref="DerReader.ReadElement"/> returned.
		/// </summary>
		private static byte[] Encode(byte tag, byte[] contents)
		{
			using (var stream = new MemoryStream())
			{
				stream.WriteByte(tag);
				if (contents.Length < 0x80)
				{
					stream.WriteByte((byte)contents.Length);
				}
				else
				{
					byte[] length = Enumerable.Reverse(BitConverter.GetBytes(contents.Length)).SkipWhile(b => b == 0).ToArray();
					stream.WriteByte((byte)(0x80 | length.Length));
					stream.Write(length, 0, length.Length);
				}

				stream.Write(contents, 0, contents.Length);
				return stream.ToArray();
			}
		}

		public override string ToString() => SubjectName.Name;
	}
}
