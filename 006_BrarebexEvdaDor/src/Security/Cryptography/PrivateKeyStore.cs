/*
 * Keeps the private keys (X.509 certificates and OpenPGP keys) for each address in a database
 * through the KeyStore base class, and tracks for each stored key whether it is the active signing
 * key, the active encryption key, or both, for its address and key type. Callers read the active
 * keys to build recipient encryption settings and sender signing settings, and set or clear the
 * active key by thumbprint or key id. A local configuration change that alters rows is saved and
 * then sent on as a replication artefact. The handlers subscribed in the constructor apply
 * incoming artefacts with the Replicated reason, which may add missing rows but never replicate
 * again. When several keys compete, the one usable for the operation with the latest expiry is
 * chosen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

using InfiniTec.Collection.Generic;

using JetBrains.Annotations;

using Brarebex.Configuration;
using Brarebex.Net;
using Brarebex.EvdaDor.Cryptography;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Security.KeyManagement;
using Brarebex.Security.Cryptography.Keys;

namespace Brarebex.EvdaDor.Security.Cryptography
{
	public class PrivateKeyStore : KeyStore<PrivateKeyStoreDbContext, UserCryptographicKey, PrivateMailKeyReference>, IPrivateKeyStore
    {
        private readonly ICertificateService _CertificateService;
        private readonly IReplicationService _ReplicationService;
        /// <summary>
        /// Opened once in the constructor and read only for the inbound S/MIME encryption
        /// algorithm.
        /// </summary>
        private readonly PrivateKeyStoreConfigurationSection _Configuration;

        public PrivateKeyStore([NotNull] Lazy<IDatabaseService> databaseService, [NotNull] ICertificateService certificateService, [NotNull] IReplicationService replicationService, IConfigurationManager configurationManager, [NotNull] Lazy<ICertificateValidator> certificateValidator)
            : base(databaseService, certificateService, replicationService, certificateValidator)
        {
            // The base constructor also receives these services; the local copies are kept for the
            // calls made in this class.
            _CertificateService = certificateService ?? throw new ArgumentNullException(nameof(certificateService));
            _ReplicationService = replicationService ?? throw new ArgumentNullException(nameof(replicationService));

            // Falls back to Create when Open yields null for the section.
            _Configuration = PrivateKeyStoreConfigurationSection.Open(configurationManager)
                             ?? PrivateKeyStoreConfigurationSection.Create(configurationManager);

            // Each SubscribeTo result accepts the next registration, so the handlers for
            // signing-key changes, generic key updates and encryption-key changes are chained
            // here.
            _ReplicationService.SubscribeTo<ActiveSigningKeyChangedReplicationArtefact>(ProcessActiveSigningCertificatesChanges)
                               .SubscribeTo<UserKeyUpdateReplicationArtefact>(ProcessKeySynchronization<UserKeyUpdateReplicationArtefact>)
                               .SubscribeTo<ActiveEncryptionKeyChangedReplicationArtefact>(ProcessActiveEncryptionCertificatesChanges);
        }

        /// <summary>
        /// Applies a replicated KeyStatus to an existing row. Only the two active flags and the key
        /// type are overwritten; the address and thumbprint identify the row and stay unchanged.
        /// </summary>
        protected override void UpdateDatabaseEntry(KeyStatus entry, UserCryptographicKey databaseKey)
        {
            databaseKey.IsActiveSigningKey = entry.IsActiveSigningKey;
            databaseKey.IsActiveEncryptionKey = entry.IsActiveEncryptionKey;
            databaseKey.KeyType = entry.KeyType;
        }

        protected override ReplicationArtifact CreateSynchronizationArtifact(IEnumerable<KeyStatus> updates,
            IEnumerable<KeyIdentifier> removals)
        {
            // This artefact type is the one the constructor routes to ProcessKeySynchronization.
            return new UserKeyUpdateReplicationArtefact(updates, removals);
        }

        protected override ReplicationArtifact CreateKeyStoreAlignmentRequestArtifact()
        {
            // Wraps the status list returned by GetKeyStatus.
            return new UserKeyAlignmentReplicationArtefact(GetKeyStatus());
        }

        protected override KeyStatus CreateKeyStatus(UserCryptographicKey key)
        {
            // EmailAddress.Parse is applied to the stored address string, so each row's Address
            // must be in a form it accepts.
            return new KeyStatus(
                new KeyIdentifier(EmailAddress.Parse(key.Address), key.Thumbprint),
                key.IsActiveEncryptionKey,
                key.IsActiveSigningKey,
                key.KeyType);
        }

        protected override KeyStoreId KeyStoreId => KeyStoreId.Private;

        /// <summary>
        /// A key counts as active for its address if it holds either role.
        /// </summary>
        protected override bool IsActiveKeyForAddress(UserCryptographicKey key)
        {
            return key.IsActiveEncryptionKey || key.IsActiveSigningKey;
        }

        protected override async Task<IEnumerable<EmailAddress>> GetAddressesWithoutActiveCertificate(
            KeyOperation keyOperation, PrivateKeyStoreDbContext context)
        {
            // Only certificate rows are considered, grouped by address; PGP rows neither count as
            // active nor make an address appear.
            var keys = context.Keys.Where(x => x.KeyType == KeyType.Certificate).GroupBy(x => x.Address);

            IQueryable<IGrouping<string, UserCryptographicKey>> filteredKeys;
            switch (keyOperation)
            {
                case KeyOperation.Sign:
                    // An address qualifies when none of its certificates is the active signing
                    // key. For example, an address with two certificates, neither of them
                    // signing-active, is returned, while an address with no certificate rows forms
                    // no group and never appears.
                    filteredKeys = keys.Where(x => x.All(y => !y.IsActiveSigningKey));
                    break;
                case KeyOperation.Encrypt:
                    filteredKeys = keys.Where(x => x.All(y => !y.IsActiveEncryptionKey));
                    break;
                default:
                    // Any other operation value yields no addresses.
                    return Enumerable.Empty<EmailAddress>();
            }

            // The grouping and filtering run in the database; only the matching address strings
            // are loaded and then parsed.
            return (await filteredKeys.Select(x => x.Key).ToListAsync()).Select(EmailAddress.Parse)
                                                                        .MaterializeIfRequired();
        }

        protected override void SelectActiveKey(UserCryptographicKey newEntry, IEnumerable<UserCryptographicKey> existingKeys)
        {
            ValidKeyOperations newKeyOperations;
            // Finds what the new key may be used for. Certificates are looked up by thumbprint in
            // the private store of both the local machine and the current user and then validated;
            // other key types are validated as PGP keys by thumbprint.
            if(newEntry.KeyType == KeyType.Certificate)
            {
                newKeyOperations = ValidateCertificate(_CertificateService.FindX509CertificateByThumbprint(newEntry.Thumbprint, CertificateStoreId.Private, null, CertificateStoreLocations.LocalMachine | CertificateStoreLocations.CurrentUser), Trace);
            }
            else
            {
                newKeyOperations = ValidatePgpKey(newEntry.Thumbprint);
            }

            // A null existingKeys is treated as empty.
            existingKeys = existingKeys?.MaterializeIfRequired() ?? Enumerable.Empty<UserCryptographicKey>();

            if(newEntry == null)
            {
                throw new ArgumentNullException(nameof(newEntry));
            }

            Brarebex.Enum<ValidKeyOperations>.EnsureValueIsDefined(newKeyOperations, true);

            // Only the first active encryption key of the same key type is cleared, so a
            // certificate and a PGP key can each stay active side by side.
            var existingEncryptionKey = existingKeys?.FirstOrDefault(k => k.KeyType == newEntry.KeyType && k.IsActiveEncryptionKey);
            // If the new key is not valid for encryption, neither it nor the existing active key
            // changes.
            if (newKeyOperations.IsValidFor(KeyOperation.Encrypt))
            {
                newEntry.IsActiveEncryptionKey = true;
                if (existingEncryptionKey != null)
                {
                    existingEncryptionKey.IsActiveEncryptionKey = false;
                }
            }

            var existingSignatureKey = existingKeys?.FirstOrDefault(k => k.KeyType == newEntry.KeyType && k.IsActiveSigningKey);
            // Signing is decided on its own, so a key valid for both operations takes over both
            // roles. For example, a new certificate usable for signing and encryption clears the
            // flag on the previously active certificate for each role.
            if (newKeyOperations.IsValidFor(KeyOperation.Sign))
            {
                newEntry.IsActiveSigningKey = true;
                if (existingSignatureKey != null)
                {
                    existingSignatureKey.IsActiveSigningKey = false;
                }
            }
        }

        /// <summary>
        /// Retrieves the encryption settings for the specified recipients:
        /// their active S/MIME encryption certificates, otherwise their active
        /// PGP encryption keys, otherwise disabled encryption.
        /// </summary>
        public async Task<IEnumerable<RecipientSignatureSettings>> GetEncryptionPreferencesAsync(IEnumerable<EmailAddress> addresses, CancellationToken cancellationToken)
        {
            // One entry is added for each input address, in input order, each chosen by the first
            // rule that yields keys.
            var recipientSignatureSettings = new List<RecipientSignatureSettings>();

            foreach (var address in addresses)
            {
                using (Trace.StartOperation("Retrieving signature and encryption settings for {0}", address))
                {
                    // Passes the active-encryption condition as the predicate forwarded to
                    // GetActiveCertificatesAsync.
                    var encryptionCertificates = await GetActiveEncryptionCertificatesAsync(address,
                        cancellationToken,
                        key => key.IsActiveEncryptionKey);
                    if (encryptionCertificates.Any())
                    {
                        // S/MIME uses the configured inbound encryption algorithm, while the
                        // digest and RSA paddings are fixed to SHA-1 variants.
                        recipientSignatureSettings.Add(new RecipientSignatureSettings(address,
                            new SMimeSigningAndEncryptionSettings(encryptionCertificates,
                                _Configuration.InboundEncryptionAlgorithms.EncryptionAlgorithm,
                                MessageIntegrityCheckAlgorithm.Sha1,
                                RsaEncryptionPadding.OaepSha1,
                                RsaSignaturePadding.Sha1)));
                        continue;
                    }
                    Trace.Verbose("No active encryption certificate found.");

                    // The third argument clears an entity's active-encryption flag and reports
                    // whether it was set, the same callback shape
                    // GetActiveEncryptionCertificatesAsync hands to the certificate lookup.
                    var pgpKeys = await GetActivePgpKeysAsync(address,
                        KeyOperation.Encrypt,
                        k => { if (!k.IsActiveEncryptionKey) return false; k.IsActiveEncryptionKey = false; return true; },
                        cancellationToken,
                        k => k.IsActiveEncryptionKey);
                    if (pgpKeys.Any())
                    {
                        // PGP settings use fixed AES-128 encryption and a SHA-1 integrity check.
                        recipientSignatureSettings.Add(new RecipientSignatureSettings(address,
                            new PgpSigningAndEncryptionSettings(pgpKeys, EncryptionAlgorithm.Aes128, MessageIntegrityCheckAlgorithm.Sha1)));
                        continue;
                    }
                    Trace.Verbose("No active encryption PGP key found.");

                    // With neither kind of key, the address still gets an entry with signing and
                    // encryption disabled, so the result has as many entries as there are
                    // addresses.
                    recipientSignatureSettings.Add(new RecipientSignatureSettings(address, SigningAndEncryptionDisabled.Default));
                }
            }

            return recipientSignatureSettings;
        }

        /// <summary>
        /// Retrieves the signer certificate together with the sender's encryption
        /// certificate and chain certificates, plus the sender's PGP signing key.
        /// </summary>
        public async Task<IEnumerable<SenderSignatureAndEncryptionSettings>> GetSignatureAndEncryptionSettingsAsync(IEnumerable<EmailAddress> addresses, CancellationToken cancellationToken)
        {
            // One result is added for each address, in input order. The settings are given no
            // address, so position is what links a result to its input.
            var signatureAndEncryptionSettings = new List<SenderSignatureAndEncryptionSettings>();

            foreach (var address in addresses)
            {
                using (Trace.StartOperation("Retrieving signature and encryption settings for {0}", address))
                {
                    // Only the first active signing certificate is used; the callback clears an
                    // entity's signing flag and reports whether it was set.
                    X509Certificate2 signatureCertificate = (await GetActiveCertificatesAsync(address, KeyOperation.Sign,
                        k => { if (!k.IsActiveSigningKey) return false; k.IsActiveSigningKey = false; return true; },
                        cancellationToken,
                        k => k.IsActiveSigningKey)).FirstOrDefault();

                    if (signatureCertificate != null)
                    {
                        Trace.Verbose("Found active signing certificate {0}, thumbprint {1}", signatureCertificate.Subject, signatureCertificate.Thumbprint);
                    }
                    else
                    {
                        Trace.Verbose("No active signing certificate found.");
                    }

                    // The encryption certificate is looked up in every case, but it reaches the
                    // result only inside the S/MIME key, so without a signing certificate it is
                    // dropped.
                    X509Certificate2 encryptCertificate = (await GetActiveEncryptionCertificatesAsync(address,
                        cancellationToken,
                        e => e.IsActiveEncryptionKey)).FirstOrDefault();

                    // Chain certificates are read from the current user location only when there
                    // is a signer; otherwise null is passed on.
                    IEnumerable<X509Certificate2> chainCertificates = signatureCertificate != null
                        ? CertificateValidator.Value.GetChainCertificates(signatureCertificate,
                              CertificateStoreLocation.CurrentUser)
                          .MaterializeOrEmpty()
                        : null;

                    var smimeSignatureKey = signatureCertificate == null
                        ? null
                        : new SMimeSignatureKey(signatureCertificate, encryptCertificate, chainCertificates);

                    // The PGP signing key is resolved independently of S/MIME, so a sender can end
                    // up with both keys, either one, or neither.
                    IPgpKey pgpSignatureKey = (await GetActivePgpKeysAsync(address,
                        KeyOperation.Sign,
                        k => { if (!k.IsActiveSigningKey) return false; k.IsActiveSigningKey = false; return true; },
                        cancellationToken,
                        k => k.IsActiveSigningKey)).FirstOrDefault();

                    if (pgpSignatureKey != null)
                    {
                        Trace.Verbose("Found active encryption PGP key {0}, thumbprint {1}", pgpSignatureKey.KeyInfo.Identity, pgpSignatureKey.KeyInfo.Footprint);
                    }
                    else
                    {
                        Trace.Verbose("No active encryption PGP key found.");
                    }

                    signatureAndEncryptionSettings.Add(new SenderSignatureAndEncryptionSettings(pgpSignatureKey, smimeSignatureKey));
                }
            }
            return signatureAndEncryptionSettings;
        }

        public Task SetActiveSigningKeyAsync(EmailAddress address, string thumbprintOrKeyId, KeyType keyType)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }
            // A call from outside counts as a configuration change, so it may be replicated.
            return SetActiveSigningKeyAsync(address, thumbprintOrKeyId, keyType, KeyUpdateReason.ConfigurationChanged);
        }

        /// <summary>
        /// Marks the matching row as the active signing key and clears the flag on every other row
        /// with the same address and key type.
        /// </summary>
        private async Task SetActiveSigningKeyAsync([NotNull] EmailAddress address, [CanBeNull] string thumbprintOrKeyId, KeyType keyType, KeyUpdateReason reason)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            Brarebex.Enum<KeyType>.EnsureValueIsDefined(keyType);
            Brarebex.Enum<KeyUpdateReason>.EnsureValueIsDefined(reason);

            using (var context = CreateDbContext())
            {
                var existingEntry = await context.Keys.Where(k => k.Address == address.Address)
                                                      .Where(k => k.KeyType == keyType)
                                                      .ToListAsync();

                var activeKeyFound = false;
                foreach (var entry in existingEntry)
                {
                    // The comparison ignores case. A null or unmatched thumbprintOrKeyId leaves
                    // every row false; for example, passing null for an address with two
                    // certificate rows clears both signing flags.
                    var setActive = entry.Thumbprint.Equals(thumbprintOrKeyId, StringComparison.OrdinalIgnoreCase);
                    if (setActive)
                    {
                        activeKeyFound = true;
                    }

                    entry.IsActiveSigningKey = setActive;
                }

                // A missing row is created only for replicated changes that name a key; a local
                // change naming an unknown key just clears the flags.
                if (!activeKeyFound && !string.IsNullOrEmpty(thumbprintOrKeyId) && reason == KeyUpdateReason.Replicated)
                {
                    var entry = context.Keys.Create();
                    entry.Address = address.Address;
                    entry.Thumbprint = thumbprintOrKeyId;
                    entry.KeyType = keyType;
                    entry.IsActiveSigningKey = true;

                    context.Keys.Add(entry);
                }

                // Saving and replication are skipped when the change tracker reports nothing
                // pending.
                if (context.ChangeTracker.HasChanges())
                {
                    await context.SaveChangesAsync();

                    // Only configuration changes made on a node in the Gateway role are
                    // replicated; updates received through replication are never sent again from
                    // here.
                    if (reason == KeyUpdateReason.ConfigurationChanged
                        && ServiceManagement.CurrentRole == EvdaDorRoles.Gateway)
                    {
                        _ReplicationService.Replicate(new ActiveSigningKeyChangedReplicationArtefact(address, thumbprintOrKeyId, keyType));
                    }
                }
            }
        }

        public async Task<IEnumerable<PrivateMailKeyReference>> GetDomainKeysAsync(string domain)
        {
            using (Trace.StartOperation("Updating cryptographic preferences"))
            {
                using (var context = CreateDbContext())
                {
                    // Domain-wide keys are stored under the address "*@" plus the domain, so for a
                    // domain value D this matches rows whose Address is "*@D". The rows are read
                    // without change tracking, and nothing here writes back.
                    var keys = await context.Keys.AsNoTracking()
                                            .Where(k => k.Address == ($"*@" + domain))
                                            .ToListAsync();

                    // Select is deferred, so the references are built when the caller enumerates,
                    // after the context has been disposed; they use only the loaded rows and the
                    // certificate service.
                    return keys.Select(CreateKeyReference);
                }
            }
        }
        protected override PrivateMailKeyReference CreateKeyReference(UserCryptographicKey key)
        {
            return new PrivateMailKeyReference(key.Thumbprint, key.IsActiveEncryptionKey, key.IsActiveSigningKey, key.KeyType, _CertificateService);
        }

        /// <summary>
        /// As an iterator, this does nothing until the caller enumerates. Each artefact is applied
        /// synchronously by blocking on the async update, and its id is then yielded whether or not
        /// the artefact belonged to this key store.
        /// </summary>
        public IEnumerable<Guid> ProcessActiveSigningCertificatesChanges(ReplicationData<ActiveSigningKeyChangedReplicationArtefact> data)
        {
            foreach (var artefactInfo in data.Artefacts)
            {
                if(artefactInfo.Artifact.KeyStoreId == KeyStoreId)
                {
                    SetActiveSigningKeyAsync(artefactInfo.Artifact.Address, artefactInfo.Artifact.Thumbprint, artefactInfo.Artifact.KeyType, KeyUpdateReason.Replicated)
                    .ConfigureAwait(false)
                    .GetAwaiter()
                    .GetResult();
                }

                yield return artefactInfo.Id;
            }
        }

        /// <summary>
        /// Only the ids of artefacts for this key store are yielded here; others are skipped
        /// without being reported, and nothing runs until the result is enumerated.
        /// </summary>
        internal IEnumerable<Guid> ProcessActiveEncryptionCertificatesChanges(ReplicationData<ActiveEncryptionKeyChangedReplicationArtefact> data)
        {
            foreach (var artefactInfo in data.Artefacts)
            {
                if (artefactInfo.Artifact.KeyStoreId == KeyStoreId)
                {
                    SetActiveEncryptionKeyAsync(artefactInfo.Artifact.Address, artefactInfo.Artifact.Thumbprint, artefactInfo.Artifact.KeyType, KeyUpdateReason.Replicated)
                    .ConfigureAwait(false)
                    .GetAwaiter()
                    .GetResult();

                    yield return artefactInfo.Id;
                }
            }
        }

        public async Task SetActiveEncryptionKeyAsync(EmailAddress address, string thumbprintOrKeyId, KeyType keyType)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            // The key type is checked here as well, before the call is passed on as a
            // configuration change.
            Brarebex.Enum<KeyType>.EnsureValueIsDefined(keyType);

            await SetActiveEncryptionKeyAsync(address, thumbprintOrKeyId, keyType, KeyUpdateReason.ConfigurationChanged);
        }

        /// <summary>
        /// Follows the same matching rules as the signing variant: the named row becomes active for
        /// encryption, and all other rows with that address and key type lose the flag.
        /// </summary>
        private async Task SetActiveEncryptionKeyAsync([NotNull] EmailAddress address, [CanBeNull] string thumbprintOrKeyId, KeyType keyType, KeyUpdateReason reason)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            Brarebex.Enum<KeyType>.EnsureValueIsDefined(keyType);
            Brarebex.Enum<KeyUpdateReason>.EnsureValueIsDefined(reason);

            using (var context = CreateDbContext())
            {
                var existingEntry = await context.Keys.Where(k => k.Address == address.Address && k.KeyType == keyType).ToListAsync();

                var activeKeyFound = false;
                foreach (var entry in existingEntry)
                {
                    var setActive = entry.Thumbprint.Equals(thumbprintOrKeyId, StringComparison.OrdinalIgnoreCase);
                    if (setActive)
                    {
                        activeKeyFound = true;
                    }

                    entry.IsActiveEncryptionKey = setActive;
                }

                if (!activeKeyFound && !string.IsNullOrEmpty(thumbprintOrKeyId) && reason == KeyUpdateReason.Replicated)
                {
                    // Before adding, the row is looked up using the address and thumbprint as key
                    // values; if such a row exists under another key type, it is left untouched
                    // instead of being added a second time.
                    var entry = await context.Keys.FindAsync(address.Address, thumbprintOrKeyId);

                    if (entry == null)
                    {
                        entry = context.Keys.Create();
                        entry.Address = address.Address;
                        entry.Thumbprint = thumbprintOrKeyId;
                        entry.KeyType = keyType;
                        entry.IsActiveEncryptionKey = true;

                        context.Keys.Add(entry);
                    }
                }

                if (context.ChangeTracker.HasChanges())
                {
                    await context.SaveChangesAsync();

                    // Encryption changes are replicated from any role, and the artefact carries
                    // this store's KeyStoreId, which the receiving handler compares with its own.
                    if (reason == KeyUpdateReason.ConfigurationChanged)
                    {
                        _ReplicationService.Replicate(new ActiveEncryptionKeyChangedReplicationArtefact(address, thumbprintOrKeyId, keyType, KeyStoreId));
                    }
                }
            }
        }

        /// <summary>
        /// Picks the best key for each address and key type using KeyCompareInfo and sets its flag
        /// for the operation. It only sets flags, clears none, and leaves saving to whoever owns
        /// the given context.
        /// </summary>
        protected override async Task SelectActiveKeyForAddressesAsync(IEnumerable<EmailAddress> activeKeys, KeyOperation keyOperation, PrivateKeyStoreDbContext context)
        {
            var addresses = activeKeys.Select(e => e.Address);

            // The Contains call is translated into the query, so every key row for the given
            // addresses is loaded at once.
            var keyList = await context.Keys.Where(e => addresses.Contains(e.Address))
                                       .ToListAsync();
            var groups = keyList.GroupBy(g => new { g.Address, g.KeyType });
            foreach (var group in groups)
            {
                // Max uses CompareTo: a usable key beats an unusable one, and then the later
                // expiry wins. For example, of two usable certificates, one expiring a year after
                // the other, the later one is selected.
                var key = group.Select(GetKeyInfo).Max();

                // A group whose best key cannot perform the operation is skipped, leaving no key
                // of that type newly activated for it.
                if (!key.KeyOperations.IsValidFor(keyOperation))
                {
                    continue;

                }

                switch (keyOperation)
                {
                    case KeyOperation.Sign:
                        key.Key.IsActiveSigningKey = true;
                        break;
                    case KeyOperation.Encrypt:
                        key.Key.IsActiveEncryptionKey = true;
                        break;
                }
            }
        }

        /// <summary>
        /// For each row the query returns whose thumbprint matches ignoring case,
        /// IsActiveEncryptionKey becomes false. Signing flags are untouched and no artefact is
        /// replicated.
        /// </summary>
        public async Task DisableActiveKeyAsync(string thumbprintOrKeyId)
        {
            if (string.IsNullOrEmpty(thumbprintOrKeyId))
            {
                throw new ArgumentNullException(nameof(thumbprintOrKeyId));
            }

            using (var context = CreateDbContext())
            {
                foreach (var key in context.Keys.Where(k => k.Thumbprint == thumbprintOrKeyId))
                {
                    key.IsActiveEncryptionKey = !key.Thumbprint.Equals(thumbprintOrKeyId, StringComparison.OrdinalIgnoreCase);
                }

                await context.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Builds the comparison data for a row. PGP keys are found by footprint in the private
        /// store, and anything else as certificates in the local machine and current user private
        /// stores; a key that cannot be found ranks as MinValue.
        /// </summary>
        private KeyCompareInfo GetKeyInfo(UserCryptographicKey databaseKey)
        {
            if (databaseKey.KeyType == KeyType.OpenPgpPublicKey)
            {
                var key = _CertificateService.FindPgpKeyByFootPrint(databaseKey.Thumbprint, CertificateStoreId.Private);
                if (key == null)
                {
                    return KeyCompareInfo.MinValue;
                }
                return new KeyCompareInfo(ValidatePgpKey(key), key.KeyInfo.ValidTo, databaseKey);
            }

            var certificate = _CertificateService.FindX509CertificateByThumbprint(databaseKey.Thumbprint, CertificateStoreId.Private, null, CertificateStoreLocations.LocalMachine | CertificateStoreLocations.CurrentUser);
            if (certificate == null)
            {
                return KeyCompareInfo.MinValue;
            }
            return new KeyCompareInfo(ValidateCertificate(certificate, Trace), certificate.NotAfter, databaseKey);
        }

        private class KeyCompareInfo : System.IComparable<KeyCompareInfo>
        {
            private readonly DateTime? _Expiration;

            public ValidKeyOperations KeyOperations { get; }

            public UserCryptographicKey Key { get; }

            public KeyCompareInfo(ValidKeyOperations keyOperations, DateTime? expiration, UserCryptographicKey key)
            {
                KeyOperations = keyOperations;
                _Expiration = expiration;
                Key = key;
            }

            /// <summary>
            /// Usability comes first, then expiry, with a null expiry counted as DateTime.MaxValue.
            /// Any two non-None operation sets tie on the first rule, so a signing-only key and an
            /// encryption-only key are ordered by expiry.
            /// </summary>
            public int CompareTo(KeyCompareInfo other)
            {
                if (KeyOperations != ValidKeyOperations.None && other.KeyOperations == ValidKeyOperations.None)
                {
                    return 1;
                }

                if (KeyOperations == ValidKeyOperations.None && other.KeyOperations != ValidKeyOperations.None)
                {
                    return -1;
                }

                return (_Expiration ?? DateTime.MaxValue).CompareTo(other._Expiration ?? DateTime.MaxValue);
            }

            /// <summary>
            /// Sentinel for keys that cannot be found: no operations, the earliest possible expiry
            /// and no row, so it ranks at or below every other value.
            /// </summary>
            public static KeyCompareInfo MinValue { get; } = new KeyCompareInfo(ValidKeyOperations.None,
                DateTime.MinValue,
                null);
        }

        /// <summary>
        /// Wraps GetActiveCertificatesAsync for encryption with a callback that clears an entity's
        /// active-encryption flag and reports whether it was set; the optional predicate is passed
        /// through unchanged.
        /// </summary>
        protected override Task<IReadOnlyCollection<X509Certificate2>> GetActiveEncryptionCertificatesAsync(
            [NotNull] EmailAddress address,
            CancellationToken cancellationToken,
            Expression<Func<UserCryptographicKey, bool>> predicate = null)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            return GetActiveCertificatesAsync(address,
                KeyOperation.Encrypt,
                k =>
                {
                    if (!k.IsActiveEncryptionKey) return false;
                    k.IsActiveEncryptionKey = false;
                    return true;
                },
                cancellationToken,
                predicate);
        }

        /// <summary>
        /// Announces a change of active key for the row's address and key type with no thumbprint.
        /// When the Set methods apply it with the Replicated reason, a null thumbprint matches no
        /// row, so that flag is cleared on every row with the address and key type and no row is
        /// added.
        /// </summary>
        protected override void ReplicateKeyChange(KeyOperation keyOperation, UserCryptographicKey activeKey, KeyType keyType)
        {
            if (keyOperation == KeyOperation.Encrypt)
            {
                _ReplicationService.Replicate(new ActiveEncryptionKeyChangedReplicationArtefact(EmailAddress.Parse(activeKey.Address), null, keyType, KeyStoreId));
            }
            else
            {
                _ReplicationService.Replicate(new ActiveSigningKeyChangedReplicationArtefact(EmailAddress.Parse(activeKey.Address), null, keyType));
            }
        }
    }
}
