using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

using JetBrains.Annotations;

using Brarebex.EvdaDor.MessageTracking;
using Brarebex.EvdaDor.Security.X509Certificates;

namespace Brarebex.EvdaDor.Cryptography
{
	/// <summary>
	/// One signer of an S/MIME signature: its certificate, if it was found, and the result of
	/// validating that certificate.
	/// </summary>
	public sealed class SMimeSignerInfo
	{
		public SMimeSignerInfo([CanBeNull] X509Certificate2 certificate, DateTime? signingTime, X509ChainStatusFlags certificateStatus)
		{
			Certificate = certificate;
			SigningTime = signingTime;
			CertificateStatus = certificateStatus;
		}

		/// <summary>
		/// Gets the signer certificate; null when the signature names a certificate that is neither
		/// in the message nor in a store.
		/// </summary>
		[CanBeNull]
		public X509Certificate2 Certificate { get; }

		/// <summary>
		/// Gets the signing time attribute of the signer, if present.
		/// </summary>
		public DateTime? SigningTime { get; }

		/// <summary>
		/// Gets the errors found when the certificate chain was validated; NoError when it is valid.
		/// </summary>
		public X509ChainStatusFlags CertificateStatus { get; }

		/// <summary>
		/// Returns what the message track keeps of this signer.
		/// </summary>
		[NotNull]
		public SMimeSignerSummary ToMessageTrackSummary()
		{
			return new SMimeSignerSummary(
				Certificate?.Thumbprint,
				Certificate?.Subject,
				Certificate?.Issuer,
				Certificate?.SerialNumber,
				Certificate?.GetAssociatedEmailAddresses().Select(address => address.Address),
				SigningTime,
				CertificateStatus);
		}
	}
}
