/*
 * Revocation request that identifies a certificate by issuer and serial number; both are required
 * and read-only.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Brarebex.Net;

namespace Brarebex.EvdaDor.WebServices.ServerCertificateEnrollment
{
	[Serializable]
	public class DigiCertCertificateRevocationRequest : CertificateRevocationRequest
	{
		public string Issuer { get; }

		public string SerialNumber { get; }

		public DigiCertCertificateRevocationRequest([NotNull] string subjectDistinguishedName, [NotNull] EmailAddress mailAddress, [NotNull] string issuer, [NotNull] string serialNumber)
			: base(subjectDistinguishedName, mailAddress)
		{
			// The issuer is checked before the serial, so when both are null the issuer is
			// reported.
			Issuer = issuer ?? throw new ArgumentNullException(nameof(issuer));
			SerialNumber = serialNumber ?? throw new ArgumentNullException(nameof(serialNumber));
		}

		/// <summary>
		/// Every call throws InvalidOperationException, so it serves as data only.
		/// </summary>
		public override Task Execute()
		{
			throw new InvalidOperationException();
		}
	}
}
