using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.MessageTracking
{
	/// <summary>
	/// What the message track keeps of an S/MIME signer: the certificate's identity and the result
	/// of its validation, not the certificate itself.
	/// </summary>
	[Serializable]
	public sealed class SMimeSignerSummary
	{
		public SMimeSignerSummary([CanBeNull] string thumbprint, [CanBeNull] string subject, [CanBeNull] string issuer, [CanBeNull] string serialNumber,
			[CanBeNull] IEnumerable<string> emailAddresses, DateTime? signingTime, X509ChainStatusFlags certificateStatus)
		{
			Thumbprint = thumbprint;
			Subject = subject;
			Issuer = issuer;
			SerialNumber = serialNumber;
			EmailAddresses = emailAddresses?.ToList() ?? new List<string>();
			SigningTime = signingTime;
			CertificateStatus = certificateStatus;
		}

		/// <summary>
		/// Gets the thumbprint of the signer certificate; null when the certificate was not found.
		/// </summary>
		public string Thumbprint { get; }

		public string Subject { get; }

		public string Issuer { get; }

		public string SerialNumber { get; }

		[NotNull]
		public IReadOnlyList<string> EmailAddresses { get; }

		/// <summary>
		/// Gets the signing time the signer stated, if any.
		/// </summary>
		public DateTime? SigningTime { get; }

		/// <summary>
		/// Gets the errors of the certificate chain; NoError when the certificate is valid.
		/// </summary>
		public X509ChainStatusFlags CertificateStatus { get; }
	}
}
