/*
 * Revocation request that names an issuer and a serial number. The issuer is required, while the
 * serial may be null.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Brarebex.Net;

namespace Brarebex.EvdaDor.WebServices.ServerCertificateEnrollment
{
	[Serializable]
	// ReSharper disable once ClassNeverInstantiated.Global
	public class SwissSignCertificateRevocationRequest : CertificateRevocationRequest
	{
		public string Issuer { get; set; }

		public string SerialNumber { get; set; }

		public SwissSignCertificateRevocationRequest([NotNull] string subjectDistinguishedName, [CanBeNull] EmailAddress mailAddress, [NotNull] string issuer, [CanBeNull] string serialNumber)
			: base(subjectDistinguishedName, mailAddress)
		{
			// Only the issuer is checked for null; a null serial number is stored unchanged.
			Issuer = issuer ?? throw new ArgumentNullException(nameof(issuer));
			SerialNumber = serialNumber;
		}

		/// <summary>
		/// Every call throws InvalidOperationException, so this object only carries its values.
		/// </summary>
		public override Task Execute()
		{
			throw new InvalidOperationException();
		}
	}
}
