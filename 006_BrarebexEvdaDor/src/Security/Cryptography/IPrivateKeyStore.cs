/*
 * Declares a store that maps internal users' e-mail addresses to their certificates and PGP keys.
 * Callers read the keys and the signing and encryption settings for addresses or a domain. They
 * choose or disable the active key or move a personal key to its domain. Listeners learn of
 * changes through the change event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Brarebex.Net;
using Brarebex.EvdaDor.Security.KeyManagement;

namespace Brarebex.EvdaDor.Security.Cryptography
{
	/// <summary>
	/// The keys of the internal users: which certificate or PGP key of an address is the active
	/// signing and the active encryption key.
	/// </summary>
	public interface IPrivateKeyStore
	{
		event EventHandler<KeyStoreChangedEventArgs> KeyChanged;

		Task<IEnumerable<IGrouping<EmailAddress, PrivateMailKeyReference>>> GetKeysForAddressesAsync(IEnumerable<EmailAddress> addresses);

		Task<IEnumerable<PrivateMailKeyReference>> GetDomainKeysAsync(string domain);

		Task<IEnumerable<RecipientSignatureSettings>> GetEncryptionPreferencesAsync(IEnumerable<EmailAddress> addresses, CancellationToken cancellationToken);

		Task<IEnumerable<SenderSignatureAndEncryptionSettings>> GetSignatureAndEncryptionSettingsAsync(IEnumerable<EmailAddress> addresses, CancellationToken cancellationToken);

		/// <summary>
		/// The identifier is a certificate thumbprint or a PGP key id; the key type says which.
		/// </summary>
		Task SetActiveSigningKeyAsync(EmailAddress address, string thumbprintOrKeyId, KeyType keyType);

		Task SetActiveEncryptionKeyAsync(EmailAddress address, string thumbprintOrKeyId, KeyType keyType);

		/// <summary>
		/// Takes only the identifier, with no address or key type.
		/// </summary>
		Task DisableActiveKeyAsync(string thumbprintOrKeyId);

		Task<bool> TryPromotePersonalToDomainKeyAsync(EmailAddress address, string thumbprint, KeyType keyType);
	}
}
