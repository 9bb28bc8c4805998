/*
 * SwissSign enrollment request that carries a signed certificate request as raw bytes, together
 * with the provider id and subject name passed to the base.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Cryptography
{
	[Serializable]
	public sealed class SwissSignCertificateEnrollmentRequest : CertificateEnrollmentRequest
	{
		[NotNull]
		public byte[] SignedCertificateRequest { get; }

		public SwissSignCertificateEnrollmentRequest(Guid providerId, string subjectDistinguishedName, byte[] signedCertificateRequest)
			: base(providerId, subjectDistinguishedName)
		{
			SignedCertificateRequest = signedCertificateRequest;
		}

		/// <summary>
		/// The type name is the constant swissSign, the same as in the SwissSign revocation
		/// request.
		/// </summary>
		protected internal override string TypeName => "swissSign";
	}
}
