/*
 * Holds the outcome of an S/MIME signature check: the overall status, the signers, any extra
 * certificates, the message digest and the RSA padding, or an error text in their place. After
 * construction, VerifySignatureAddressMatching compares a sender address with the e-mail addresses
 * in the signers' certificates and records both the required and the actual matching level.
 * CreateSignatureValidationResult then turns this state into an SMimeSignatureValidation. If
 * matching was never verified, both matching properties still hold their enum's zero value at that
 * point.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using JetBrains.Annotations;

using Brarebex.Net;
using Brarebex.EvdaDor.MessageTracking;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.Security.X509Certificates;

namespace Brarebex.EvdaDor.Cryptography
{
	public class SMimeSignatureValidationResult : SignatureValidationResult
	{
		[NotNull]
		public IList<SMimeSignerInfo> Signers { get; }

		[CanBeNull]
		public IEnumerable<X509Certificate2> AdditionalCertificates { get; }

		public SMimeSignerAddressMatching ActualAddressMatching { get; private set; }

		public SMimeSignerAddressMatching RequiredAddressMatching { get; private set; }

		public SignatureStatus SignatureStatus { get; }

		public byte[] MessageDigest { get; }

		public RSASignaturePaddingMode Padding { get; }

		public SMimeSignatureValidationResult([NotNull] SignatureStatus signatureStatus, [NotNull] IEnumerable<SMimeSignerInfo> signers, [CanBeNull] IEnumerable<X509Certificate2> additionalCertificates, byte[] messageDigest, RSASignaturePaddingMode padding = RSASignaturePaddingMode.Pkcs1)
		{
			if (signers == null)
			{
				throw new ArgumentNullException(nameof(signers));
			}

			SignatureStatus = signatureStatus;
			AdditionalCertificates = additionalCertificates;
			MessageDigest = messageDigest;
			Padding = padding;
			// ToList copies signers into a new list, so later changes to the caller's sequence do
			// not show here. additionalCertificates may be null and is stored as given.
			Signers = signers.ToList();
		}

		public void VerifySignatureAddressMatching([NotNull] EmailAddress sender, SignerAddressMatchingMode requiredSignerAddressMatching)
		{
			if (sender == null)
			{
				throw new ArgumentNullException(nameof(sender));
			}

			// Maps the configured mode one to one onto the result's own enum. None or an undefined
			// value throws before any property is changed.
			switch (requiredSignerAddressMatching)
			{
				case SignerAddressMatchingMode.AllowAnyAddress:
					RequiredAddressMatching = SMimeSignerAddressMatching.AllowAnyAddress;
					break;

				case SignerAddressMatchingMode.RequireDomainMatch:
					RequiredAddressMatching = SMimeSignerAddressMatching.RequireDomainMatch;
					break;

				case SignerAddressMatchingMode.RequireExactMatch:
					RequiredAddressMatching = SMimeSignerAddressMatching.RequireExactMatch;
					break;

				default:
					throw new InvalidEnumArgumentException(nameof(requiredSignerAddressMatching), (int)requiredSignerAddressMatching, typeof(SignerAddressMatchingMode));
			}

			// Collects every non-null e-mail address from signers that have a certificate. Signers
			// without a certificate are skipped rather than causing an error.
			var emailAddresses = Signers.Where(signer => signer.Certificate != null).SelectMany(signer => signer.Certificate.GetAssociatedEmailAddresses(), (signer, emailAddress) => new { signer, emailAddress })
				.Where(e => e.emailAddress != null)
				.Select(e => e.emailAddress)
				.ToList();

			if (emailAddresses.Any(address => address == sender))
			{
				ActualAddressMatching = SMimeSignerAddressMatching.ExactMatch;
			}
			else if (emailAddresses.Any(address => address.Domain.Equals(sender.Domain, StringComparison.OrdinalIgnoreCase)))
			{
				ActualAddressMatching = SMimeSignerAddressMatching.DomainMatch;
			}
			else
			{
				ActualAddressMatching = SMimeSignerAddressMatching.NoMatch;
			}
		}

		/// <summary>
		/// Error form: Signers and AdditionalCertificates become empty lists rather than null.
		/// Status, digest and padding keep their type defaults.
		/// </summary>
		public SMimeSignatureValidationResult(string validationError) : base(validationError)
		{
			Signers = new List<SMimeSignerInfo>();
			AdditionalCertificates = new List<X509Certificate2>();
		}

		public override CryptographicOperationResult CreateSignatureValidationResult()
		{
			// A non-empty ValidationError takes priority and produces the error form, whatever the
			// status or signers are.
			if (!string.IsNullOrEmpty(ValidationError))
			{
				return new SMimeSignatureValidation(ValidationError);
			}

			// Each signer is turned into its tracking summary. The matching values are whatever
			// VerifySignatureAddressMatching last set.
			return new SMimeSignatureValidation(SignatureStatus,
				Signers.Select(e => e.ToMessageTrackSummary()), RequiredAddressMatching, ActualAddressMatching, MessageDigest, Padding);
		}

		/// <summary>
		/// Only the ValidWithModifiedContent status counts as modified content.
		/// </summary>
		public override bool HasContentBeenModified => SignatureStatus == SignatureStatus.ValidWithModifiedContent;
	}
}
