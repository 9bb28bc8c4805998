/*
 * Revocation request that names a certificate by thumbprint, on top of the subject and address
 * passed to its base.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Brarebex.Net;

namespace Brarebex.EvdaDor.WebServices.ServerCertificateEnrollment
{
	[Serializable]
	// ReSharper disable once UnusedMember.Global
	public class DTrustCertificateRevocationRequest : CertificateRevocationRequest
	{
		/// <summary>
		/// May be null, since the constructor stores the argument without checking it.
		/// </summary>
		public string CertificateThumbprint { get; set; }

		public DTrustCertificateRevocationRequest([NotNull] string subjectDistinguishedName, [CanBeNull] EmailAddress mailAddress, [CanBeNull] string certificateThumbprint)
			: base(subjectDistinguishedName, mailAddress)
		{
			CertificateThumbprint = certificateThumbprint;
		}

		/// <summary>
		/// Every call throws InvalidOperationException, so this request holds revocation data only.
		/// </summary>
		public override Task Execute()
		{
			throw new InvalidOperationException();
		}
	}
}
