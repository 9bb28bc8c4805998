/*
 * Read-only snapshot of one certificate request: its identifier, subject, enrollment status and
 * resulting certificate, plus a second property of the same status type.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Brarebex.EvdaDor.WebServices;

namespace Brarebex.EvdaDor.WebServices.CertificateEnrollment
{
	// ReSharper disable once ClassNeverInstantiated.Global
	public sealed class CertificateRequestStatus
	{
		public Guid Id { get; set; }

		public string SubjectDistinguishedName { get; set; }

		public CertificateEnrollmentStatus Status { get; set; }

		public X509Certificate2 Certificate { get; set; }

		public CertificateEnrollmentStatus Type { get; set; }
	}
}
