/*
 * Immutable result row for one partner address. The constructor fills every setting once, and only
 * the public key list is copied. Nullable values keep the difference between "set to this value"
 * and "not set here", which the callers rely on to tell address settings from inherited domain
 * settings.
 */
using System.Collections.Generic;
using System.Linq;

using Brarebex.Net;
using Brarebex.EvdaDor.Security.KeyManagement;
using Brarebex.EvdaDor.WebServices;
using Brarebex.Security.Cryptography.Keys;

namespace Brarebex.EvdaDor.Security.Cryptography
{
	/// <summary>
	/// The settings and keys of one partner address ("*@domain" for the domain row); a null
	/// setting is not set at this level.
	/// </summary>
	public sealed class PartnerAddressInfo
	{
		/// <summary>
		/// Every value except the key list is stored as passed, with no validation.
		/// </summary>
		public PartnerAddressInfo(EmailAddress address, CryptographicTechnologyPreference? preferredTechnology, string symmetricEncryptionPassword, bool? areAlgorithmsPinned, MessageIntegrityCheckAlgorithm? signatureAlgorithm, RsaSignaturePadding? signaturePaddingAlgorithm, EncryptionAlgorithm? encryptionAlgorithm, RsaEncryptionPadding? encryptionPaddingAlgorithm, string inboundContentFilterSet, string outboundContentFilterSet, IEnumerable<PublicMailKeyReference> keys, UrlProtectionSettings urlProtection)
		{
			Address = address;
			PreferredTechnology = preferredTechnology;
			SymmetricEncryptionPassword = symmetricEncryptionPassword;
			AreAlgorithmsPinned = areAlgorithmsPinned;
			SignatureAlgorithm = signatureAlgorithm;
			SignaturePaddingAlgorithm = signaturePaddingAlgorithm;
			EncryptionAlgorithm = encryptionAlgorithm;
			EncryptionPaddingAlgorithm = encryptionPaddingAlgorithm;
			InboundContentFilterSet = inboundContentFilterSet;
			OutboundContentFilterSet = outboundContentFilterSet;
			// Null keys become an empty list, so Keys is never null. Otherwise the list is copied,
			// and later changes to the source do not show here.
			Keys = keys?.ToList() ?? new List<PublicMailKeyReference>();
			UrlProtection = urlProtection;
		}

		public EmailAddress Address { get; }

		public CryptographicTechnologyPreference? PreferredTechnology { get; }

		/// <summary>
		/// Stored exactly as passed. The text form of the password is kept on the object.
		/// </summary>
		public string SymmetricEncryptionPassword { get; }

		/// <summary>
		/// Null means pinning is not set at this level. True and false are explicit choices.
		/// </summary>
		public bool? AreAlgorithmsPinned { get; }

		public MessageIntegrityCheckAlgorithm? SignatureAlgorithm { get; }

		public RsaSignaturePadding? SignaturePaddingAlgorithm { get; }

		public EncryptionAlgorithm? EncryptionAlgorithm { get; }

		public RsaEncryptionPadding? EncryptionPaddingAlgorithm { get; }

		public string InboundContentFilterSet { get; }

		public string OutboundContentFilterSet { get; }

		/// <summary>
		/// Read-only view of the list built in the constructor.
		/// </summary>
		public IReadOnlyList<PublicMailKeyReference> Keys { get; }

		public UrlProtectionSettings UrlProtection { get; }
	}
}
