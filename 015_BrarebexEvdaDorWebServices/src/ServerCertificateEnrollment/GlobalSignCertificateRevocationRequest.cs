/*
 * Revocation request that identifies a certificate by serial number and issue time, with the
 * subject and an optional address passed to its base.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Brarebex.Net;

namespace Brarebex.EvdaDor.WebServices.ServerCertificateEnrollment
{
	[Serializable]
	// ReSharper disable once ClassNeverInstantiated.Global
	public class GlobalSignCertificateRevocationRequest : CertificateRevocationRequest
	{
		public string SerialNumber { get; set; }

		// ReSharper disable once NotAccessedAutoPropertyValue.Global
		public DateTime Issued { get; set; }

		public GlobalSignCertificateRevocationRequest([NotNull] string subjectDistinguishedName, [CanBeNull] EmailAddress mailAddress, [CanBeNull] string serialNumber, DateTime issued)
			: base(subjectDistinguishedName, mailAddress)
		{
			// The serial may be null, and the time is stored as given with no check.
			SerialNumber = serialNumber;
			Issued = issued;
		}

		/// <summary>
		/// Every call throws InvalidOperationException, so the object is a holder for revocation
		/// data.
		/// </summary>
		public override Task Execute()
		{
			throw new InvalidOperationException();
		}
	}
}
