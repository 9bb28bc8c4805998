/*
 * Contract for the partner store. It reads and writes partner settings at three levels: a single
 * address, a whole domain ("*") and the global default ("*"/"*"). It also holds the partners'
 * public keys and symmetric passwords. Its events tell subscribers when keys, symmetric keys or
 * settings change. Most reads are asynchronous and cancellable. The password repair and reset
 * members are synchronous.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

using Brarebex.Net;
using Brarebex.EvdaDor.Security.KeyManagement;
using Brarebex.EvdaDor.WebServices;
using Brarebex.Security.Cryptography.Keys;

namespace Brarebex.EvdaDor.Security.Cryptography
{
	/// <summary>
	/// The partners: their settings per address, domain ("*") and globally ("*"/"*"), and their
	/// public keys; answers which technology, algorithms and keys apply to a recipient.
	/// </summary>
	public interface IPartnerService
	{
		/// <summary>
		/// Raised when a public key changes.
		/// </summary>
		event EventHandler<KeyStoreChangedEventArgs> KeyChanged;

		/// <summary>
		/// Raised when a symmetric key changes.
		/// </summary>
		event EventHandler<SymmetricKeyChangedEventArgs> SymmetricKeyChanged;

		/// <summary>
		/// Raised when partner settings change, with no data about what changed.
		/// </summary>
		event EventHandler PartnerSettingsChanged;

		/// <summary>
		/// Returns public key references grouped by the address they belong to.
		/// </summary>
		Task<IEnumerable<IGrouping<EmailAddress, PublicMailKeyReference>>> GetKeysForAddressesAsync(IEnumerable<EmailAddress> addresses);

		/// <summary>
		/// Combines the supported technologies, key operation, preference and lookup behaviour into
		/// signature settings for each recipient.
		/// </summary>
		Task<IEnumerable<RecipientSignatureSettings>> GetCryptographicPreferencesAsync(IEnumerable<EmailAddress> addresses, CryptograhicTechnologies supportedTechnologies, KeyOperation keyOperation, CryptographicPreference cryptographicPreference, CryptographicKeyLookupBehaviour keyLookupBehaviour, CancellationToken cancellationToken);

		Task<IReadOnlyCollection<X509Certificate2>> GetActiveEncryptionCertificatesAsync(EmailAddress address, CancellationToken cancellationToken);

		Task AddOrUpdateEncryptionPreferencesAsync(IEnumerable<EmailAddress> addresses, MessageIntegrityCheckAlgorithm messageIntegrityCheckAlgorithm, RsaSignaturePadding signaturePaddingAlgorithm, EncryptionAlgorithm encryptionAlgorithm, RsaEncryptionPadding encryptionPaddingAlgorithm, CancellationToken cancellationToken);

		/// <summary>
		/// Every setting is nullable, so a caller can pass only some of them. The symmetric
		/// password is optional and defaults to null.
		/// </summary>
		Task AddOrUpdatePartnerAsync(EmailAddress address, CryptographicTechnologyPreference? preference, bool? areAlgorithmsPinned, MessageIntegrityCheckAlgorithm? signatureAlgorithm, EncryptionAlgorithm? encryptionAlgorithm, RsaEncryptionPadding? encryptionPaddingAlgorithm, RsaSignaturePadding? signaturePaddingAlgorithm, string symmetricEncryptionPassword = null);

		Task AddOrUpdatePartnerAsync(EmailAddress address, string inboundContentFilterSet, string outboundContentFilterSet);

		Task AddOrUpdatePartnerAsync(EmailAddress address, UrlProtectionSettings urlProtection);

		Task SetDefaultPartnerSettingsAsync(CryptographicTechnologyPreference encryptionPreference, string inboundContentFilterSet, string outboundContentFilterSet, UrlProtectionSettings urlProtection);

		Task<GlobalPartnerSettings> GetDefaultPartnerSettingsAsync();

		Task ResetAlgorithmsAsync(string domain, MessageIntegrityCheckAlgorithm? signatureAlgorithm, EncryptionAlgorithm? encryptionAlgorithm);

		/// <summary>
		/// The flag decides whether a domain-level password may be returned in place of the
		/// address's own. The name says the result may be null.
		/// </summary>
		Task<string> GetSymmetricPasswordOrNullAsync(EmailAddress address, bool includeDomainPassword, CancellationToken cancellationToken);

		Task SetSymmetricEncryptionPasswordAsync(EmailAddress address, string password, CancellationToken cancellationToken);

		/// <summary>
		/// Lists the addresses whose stored symmetric passwords cannot be decrypted. Its results
		/// can be handed to the repair or reset members.
		/// </summary>
		IEnumerable<EmailAddress> GetAddressesForUndecryptableSymmetricEncryptionPasswords();

		/// <summary>
		/// Takes one password for all the given addresses and returns a list of addresses.
		/// </summary>
		IEnumerable<EmailAddress> RepairPartnerPasswords(IEnumerable<EmailAddress> addresses, string password);

		void ResetPartnerPasswords(IEnumerable<EmailAddress> addresses);

		Task<bool> DomainExistsAsync(string domain);

		Task<bool> EmailAddressExistsAsync(EmailAddress address);

		/// <summary>
		/// Paging: offset and count are optional. The domain filter defaults to empty text.
		/// </summary>
		Task<IEnumerable<PartnerDomainInfo>> GetSettingsForDomainsAsync(string domainFilter = "", int? offset = default, int? count = default);

		/// <summary>
		/// Lists the address rows of one domain, with an optional filter and paging.
		/// </summary>
		Task<IEnumerable<PartnerAddressInfo>> GetSettingsForAddressesAsync(string domain, string filter = null, int? offset = default, int? count = default);

		Task<PartnerAddressInfo> GetDomainSettingsAsync(string domain);

		Task<UrlSafeguardPartnerSettings> GetUrlSafeguardConfiguration(EmailAddress address, bool isTrusted, CancellationToken cancellationToken);

		Task<string> GetInboundContentFilterSetOrNullAsync(EmailAddress address, CancellationToken cancellationToken);

		Task<string> GetOutboundContentFilterSetOrNullAsync(EmailAddress address, CancellationToken cancellationToken);

		Task RemoveDomainAsync(string domain);

		Task RemoveAddressAsync(IEnumerable<EmailAddress> addresses);

		/// <summary>
		/// Takes a thumbprint and key type and reports its outcome as a bool rather than by
		/// throwing.
		/// </summary>
		Task<bool> TryPromotePersonalToDomainKeyAsync(EmailAddress address, string thumbprint, KeyType keyType);
	}
}
