using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.MessageTracking
{
	/// <summary>
	/// The message track record of an S/MIME signature check: either its outcome, or the error that
	/// prevented the check.
	/// </summary>
	[Serializable]
	public sealed class SMimeSignatureValidation : CryptographicOperationResult
	{
		/// <summary>
		/// Records that the signature could not be checked.
		/// </summary>
		public SMimeSignatureValidation([NotNull] string validationError)
		{
			ValidationError = validationError ?? throw new ArgumentNullException(nameof(validationError));
			Signers = new List<SMimeSignerSummary>();
		}

		/// <summary>
		/// Records the outcome of a signature check.
		/// </summary>
		public SMimeSignatureValidation(SignatureStatus signatureStatus, [NotNull] IEnumerable<SMimeSignerSummary> signers,
			SMimeSignerAddressMatching requiredAddressMatching, SMimeSignerAddressMatching actualAddressMatching,
			[CanBeNull] byte[] messageDigest, RSASignaturePaddingMode padding)
		{
			if (signers == null)
			{
				throw new ArgumentNullException(nameof(signers));
			}

			SignatureStatus = signatureStatus;
			Signers = signers.ToList();
			RequiredAddressMatching = requiredAddressMatching;
			ActualAddressMatching = actualAddressMatching;
			MessageDigest = messageDigest;
			Padding = padding;
		}

		/// <summary>
		/// Gets the reason why the signature could not be checked; null when it was checked.
		/// </summary>
		[CanBeNull]
		public string ValidationError { get; }

		public SignatureStatus SignatureStatus { get; }

		[NotNull]
		public IReadOnlyList<SMimeSignerSummary> Signers { get; }

		public SMimeSignerAddressMatching RequiredAddressMatching { get; }

		public SMimeSignerAddressMatching ActualAddressMatching { get; }

		[CanBeNull]
		public byte[] MessageDigest { get; }

		public RSASignaturePaddingMode Padding { get; }

		/// <summary>
		/// Gets whether the signature was checked and matches, and the signer addresses meet the requirement.
		/// </summary>
		public bool IsValid => ValidationError == null
			&& (SignatureStatus == SignatureStatus.Valid || SignatureStatus == SignatureStatus.ValidWithModifiedContent)
			&& IsAddressMatchingSatisfied;

		private bool IsAddressMatchingSatisfied
		{
			get
			{
				switch (RequiredAddressMatching)
				{
					case SMimeSignerAddressMatching.RequireExactMatch:
						return ActualAddressMatching == SMimeSignerAddressMatching.ExactMatch;
					case SMimeSignerAddressMatching.RequireDomainMatch:
						return ActualAddressMatching == SMimeSignerAddressMatching.ExactMatch || ActualAddressMatching == SMimeSignerAddressMatching.DomainMatch;
					default:
						return true;
				}
			}
		}
	}
}
