using System;

namespace Brarebex.EvdaDor.MailValidation
{
	/// <summary>
	/// Represents the result of the verification of one DKIM signature.
	/// </summary>
	public sealed class DkimValidationResult
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DkimValidationResult" /> class.
		/// </summary>
		/// <param name="status">The failures found, or <see cref="DkimSignatureFailures.None" />.</param>
		/// <param name="signingDomain">The signing domain identifier ("d" tag), if known.</param>
		/// <param name="signatureTimestamp">The time the signature was created ("t" tag), if known.</param>
		public DkimValidationResult(DkimSignatureFailures status, string signingDomain = null, DateTime? signatureTimestamp = null)
		{
			Status = status;
			SigningDomain = signingDomain;
			SignatureTimestamp = signatureTimestamp;
		}

		/// <summary>
		/// Gets the failures found; <see cref="DkimSignatureFailures.None" /> if the signature is valid.
		/// </summary>
		public DkimSignatureFailures Status { get; }

		/// <summary>
		/// Gets the signing domain identifier, or <c>null</c> if the header could not be read.
		/// </summary>
		public string SigningDomain { get; }

		/// <summary>
		/// Gets the time the signature was created, or <c>null</c> if unspecified.
		/// </summary>
		public DateTime? SignatureTimestamp { get; }
	}
}
