/*
 * Immutable result row for one partner domain. It holds the domain row settings, the number of
 * addresses under the domain, a flag for a domain key, and the trust, IP address and certificate
 * data. Every value is stored exactly as passed in. Nullable members stay null when the source
 * held no value. The byte arrays are kept by reference, not copied.
 */
using System;

using Brarebex.EvdaDor.Security.KeyManagement;
using Brarebex.EvdaDor.WebServices;
using Brarebex.Security.Cryptography.Keys;

namespace Brarebex.EvdaDor.Security.Cryptography
{
	/// <summary>
	/// One partner domain: its domain row settings, how many addresses it has, and its domain trust.
	/// </summary>
	public sealed class PartnerDomainInfo
	{
		/// <summary>
		/// No argument is checked. A null domain or arrays are accepted as they are.
		/// </summary>
		public PartnerDomainInfo(string domain, int userCount, CryptographicTechnologyPreference? preferredTechnology, bool? areAlgorithmsPinned, MessageIntegrityCheckAlgorithm? signatureAlgorithm, RsaSignaturePadding? signaturePaddingAlgorithm, EncryptionAlgorithm? encryptionAlgorithm, RsaEncryptionPadding? encryptionPaddingAlgorithm, string symmetricEncryptionPassword, string inboundContentFilterSet, string outboundContentFilterSet, bool hasDomainCertificate, int? gravity, int? levelOfTrust, DateTime? created, byte[] ipAddressData, DateTime? ipAddressDataLastModified, short? requiredConnectionSecurity, byte[] certificateData, UrlProtectionSettings urlProtection)
		{
			Domain = domain;
			UserCount = userCount;
			PreferredTechnology = preferredTechnology;
			AreAlgorithmsPinned = areAlgorithmsPinned;
			SignatureAlgorithm = signatureAlgorithm;
			SignaturePaddingAlgorithm = signaturePaddingAlgorithm;
			EncryptionAlgorithm = encryptionAlgorithm;
			EncryptionPaddingAlgorithm = encryptionPaddingAlgorithm;
			SymmetricEncryptionPassword = symmetricEncryptionPassword;
			InboundContentFilterSet = inboundContentFilterSet;
			OutboundContentFilterSet = outboundContentFilterSet;
			HasDomainCertificate = hasDomainCertificate;
			Gravity = gravity;
			LevelOfTrust = levelOfTrust;
			Created = created;
			IPAddressData = ipAddressData;
			IPAddressDataLastModified = ipAddressDataLastModified;
			RequiredConnectionSecurity = requiredConnectionSecurity;
			CertificateData = certificateData;
			UrlProtection = urlProtection;
		}

		public string Domain { get; }

		/// <summary>
		/// Not nullable, unlike most values here, so a count is always present, zero when the
		/// domain has no addresses.
		/// </summary>
		public int UserCount { get; }

		public CryptographicTechnologyPreference? PreferredTechnology { get; }

		public bool? AreAlgorithmsPinned { get; }

		public MessageIntegrityCheckAlgorithm? SignatureAlgorithm { get; }

		public RsaSignaturePadding? SignaturePaddingAlgorithm { get; }

		public EncryptionAlgorithm? EncryptionAlgorithm { get; }

		public RsaEncryptionPadding? EncryptionPaddingAlgorithm { get; }

		public string SymmetricEncryptionPassword { get; }

		public string InboundContentFilterSet { get; }

		public string OutboundContentFilterSet { get; }

		/// <summary>
		/// The domain has a "*@domain" key.
		/// </summary>
		public bool HasDomainCertificate { get; }

		/// <summary>
		/// Nullable, so a domain may carry no value.
		/// </summary>
		public int? Gravity { get; }

		public int? LevelOfTrust { get; }

		public DateTime? Created { get; }

		/// <summary>
		/// The same array the caller passed. Changing its bytes afterwards changes what this object
		/// returns.
		/// </summary>
		public byte[] IPAddressData { get; }

		/// <summary>
		/// Nullable. It can be null even when IPAddressData is set, since each value is taken
		/// separately.
		/// </summary>
		public DateTime? IPAddressDataLastModified { get; }

		/// <summary>
		/// A short rather than an int, and nullable.
		/// </summary>
		public short? RequiredConnectionSecurity { get; }

		/// <summary>
		/// Kept by reference, like IPAddressData, so its contents are shared with the caller.
		/// </summary>
		public byte[] CertificateData { get; }

		public UrlProtectionSettings UrlProtection { get; }
	}
}
