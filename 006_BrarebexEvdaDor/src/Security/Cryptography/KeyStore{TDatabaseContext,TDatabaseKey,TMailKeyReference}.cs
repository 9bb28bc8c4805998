/*
 * Keeps a database table of key entries, each an address (or a domain wildcard "*@domain") plus a
 * thumbprint and key type (X509 or PGP), in step with a certificate service, and hands out the
 * active keys for an address. Certificate and PGP events become KeyReferenceInfo items queued on
 * an AsyncRunner. ProcessPendingOperationsAsync applies each batch in one context, saves, asks the
 * subclass to pick new active keys for affected addresses, saves again and then raises KeyChanged.
 * Personal keys can be promoted to a domain wildcard entry, and that promotion is replicated to
 * other roles. Lookups read address and wildcard entries, check them against the certificate
 * store, and disable failing keys through a callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

using InfiniTec;
using InfiniTec.Collection.Generic;
using InfiniTec.Diagnostics;

using JetBrains.Annotations;

using Brarebex.Collections.Generic;
using Brarebex.Net;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Licensing;
using Brarebex.EvdaDor.Net.Smtp;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.Security.KeyManagement;
using Brarebex.EvdaDor.Security.X509Certificates;
using Brarebex.EvdaDor.Text;
using Brarebex.Threading;
using PooledStringBuilder = Brarebex.EvdaDor.Text.PooledStringBuilder;
using X509ChainStatusFlags = System.Security.Cryptography.X509Certificates.X509ChainStatusFlags;
using X509KeyUsageFlags = System.Security.Cryptography.X509Certificates.X509KeyUsageFlags;
using X509RevocationFlag = System.Security.Cryptography.X509Certificates.X509RevocationFlag;
using X509RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode;
using Brarebex.EvdaDor.Cryptography;
using Brarebex.EvdaDor.Data.Linq;
using Brarebex.EvdaDor.Security.Cryptography;
using Brarebex.Security.Cryptography.X509Certificates;
using Brarebex.Text;
namespace Brarebex.EvdaDor.Security.Cryptography
{
	/// <summary>
	/// Abstract base class for keystores which provide keys for encrypting and signing messages.
	/// </summary>
	public abstract class KeyStore<TDatabaseContext, TDatabaseKey, TMailKeyReference> where TDatabaseContext : DbContext, IDatabaseKeyContext<TDatabaseKey> where TDatabaseKey : class, ICryptographicKey where TMailKeyReference : MailKeyReference
	{
		/// <summary>
		/// Source of X509 certificates and PGP keys by thumbprint, and of the add, change and
		/// remove events the constructor subscribes to.
		/// </summary>
		private readonly ICertificateService _CertificateService;
		/// <summary>
		/// Sends promotion and alignment artifacts to other roles, and delivers replicated
		/// promotions back to ProcessReplicatedPromotion.
		/// </summary>
		private readonly IReplicationService _ReplicationService;
		/// <summary>
		/// Lazy, so the validator is first resolved when a certificate is validated, not when the
		/// store is built.
		/// </summary>
		protected readonly Lazy<ICertificateValidator> CertificateValidator;

        /// <summary>
		/// Creates a new instance of <see cref="KeyStore{TDatabaseContext,TDatabaseKey,TMailKeyReference}"/>
		/// </summary>
		/// <param name="databaseService">The database service.</param>
		/// <param name="certificateService">The certificate service.</param>
		/// <param name="replicationService">The replication service.</param>
		/// <param name="certificateValidator">The certificate validator.</param>
		protected KeyStore([NotNull] Lazy<IDatabaseService> databaseService, [NotNull] ICertificateService certificateService, [NotNull] IReplicationService replicationService, [NotNull] Lazy<ICertificateValidator> certificateValidator)
		{
			// All four dependencies are checked before any field is set or any event is
			// subscribed, so a failed construction leaves no handler attached.
			if (databaseService == null)
			{
				throw new ArgumentNullException(nameof(databaseService));
			}

			if (certificateService == null)
			{
				throw new ArgumentNullException(nameof(certificateService));
			}

			if (replicationService == null)
			{
				throw new ArgumentNullException(nameof(replicationService));
			}

			if (certificateValidator == null)
			{
				throw new ArgumentNullException(nameof(certificateValidator));
			}

			_DatabaseService = databaseService;

			_CertificateService = certificateService;

			_ReplicationService = replicationService;

            CertificateValidator = certificateValidator;

            // Created before the event subscriptions below, because every handler passes its batch
            // to this runner and then waits on it.
            KeyProcessor = new AsyncRunner<KeyReferenceInfo>(ProcessPendingOperationsAsync);

            // Each handler filters the affected keys, queues them on KeyProcessor and blocks until
            // the batch has been written.
            _CertificateService.CertificatesAdded += CertificateServiceOnCertificatesAdded;
            _CertificateService.CertificatesOrPgpKeysRemoved += CertificateOrPgpKeysServiceOnCertificatesOrPgpKeysRemoved;
            _CertificateService.PgpKeysAdded += CertificateServiceOnPgpKeysAdded;
            _CertificateService.PgpKeysChanged += CertificateServiceOnPgpKeysChanged;

            // Promotions made on another role come back here. They are rerun with reason
            // Replicated, which is never replicated again.
            _ReplicationService.SubscribeTo<PromotePersonalToDomainCertificateReplicationArtifact>(ProcessReplicatedPromotion);
		}

        /// <summary>
        /// Copies a received KeyStatus onto a tracked entity. ProcessKeySynchronization calls it
        /// for found entries and for newly created ones before it saves.
        /// </summary>
        protected abstract void UpdateDatabaseEntry(KeyStatus entry, TDatabaseKey databaseKey);

		/// <summary>
		/// Is raised whenever a certificate is changed.
		/// </summary>
		public event EventHandler<KeyStoreChangedEventArgs> KeyChanged;

	    /// <summary>
	    /// Generates a <see cref="ReplicationArtifact"/> containing multiple certificates to be synchronized with the Email or Gateway
	    /// Role to ensure that the keybases on both ends contain the same information.
	    /// </summary>
	    /// <param name="updates">A list of certificates that should be synchronized to the remote role.</param>
	    /// <param name="removals">A list of certificates to delete in the remote role.</param>
	    /// <returns>Returns a <see cref="KeyStoreAlignmentResponseArtifact"/> containing the additions and removals.</returns>
	    protected abstract ReplicationArtifact CreateSynchronizationArtifact([NotNull] IEnumerable<KeyStatus> updates, [NotNull] IEnumerable<KeyIdentifier> removals);

		/// <summary>
		/// Generates a replication artifact which is a request for all synchronized certificates.
		/// </summary>
		/// <returns>Returns a <see cref="KeyStoreAlignmentRequestArtifact"/>.</returns>
		protected abstract ReplicationArtifact CreateKeyStoreAlignmentRequestArtifact();

        /// <summary>
        /// ConfigurationChanged is the only reason after which the promotion is replicated, so a
        /// local call is announced to other roles.
        /// </summary>
        public Task<bool> TryPromotePersonalToDomainKeyAsync(EmailAddress address, string thumbprint, KeyType keyType)
		{
            return TryPromotePersonalToDomainKeyAsync(address, thumbprint, keyType, KeyUpdateReason.ConfigurationChanged);
		}

        private async Task<bool> TryPromotePersonalToDomainKeyAsync([NotNull] EmailAddress address, string thumbprint, KeyType keyType, KeyUpdateReason reason)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            // An empty thumbprint is rejected with ArgumentNullException just like a null one.
            if (thumbprint.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(thumbprint));
            }

            // Undefined enum values are rejected before any database work.
            Enum<KeyType>.EnsureValueIsDefined(keyType, false);
            Enum<KeyUpdateReason>.EnsureValueIsDefined(reason, false);

            using (TDatabaseContext context = CreateDbContext())
            {
                // Find takes the key values in the entity's key order, here the address first and
                // the thumbprint second.
                var databaseEntry = await context.Keys
                                                 .FindAsync(address.Address, thumbprint);

                // Set only when GetEphemeralKey made a placeholder. The placeholder is never added
                // to the context, so it must not be removed below.
                var isEphemeralKey = false;

                if (databaseEntry != null)
                {
                    // Remove the specific key
                    context.Keys.Remove(databaseEntry);
                }
                else
                {
                    // A replicated promotion may reach a role that holds the key under another
                    // address of the same domain, or not at all, so only that case goes on without
                    // an exact entry.
                    if (reason != KeyUpdateReason.Replicated)
                    {
                        return false;
                    }

                    var databaseFamily = await context.Keys
                                                      .FirstOrDefaultAsync(k => k.Address.EndsWith("@" + address.Domain) && k.Thumbprint == thumbprint && k.KeyType == keyType);

                    // With no entry in the domain, a placeholder supplies the thumbprint and type
                    // for the new wildcard.
                    databaseEntry = databaseFamily ?? GetEphemeralKey(address, thumbprint, keyType, context, out isEphemeralKey);
                }

                // Look for a wildcard key
                var list = await context.Keys
                                        .Where(k => k.Address == "*@" + address.Domain && k.KeyType == keyType)
                                        .ToListAsync();

                // The key is already a domain key. Returning before any save drops the removal
                // staged above together with the context.
                if (list.Any(k => k.Thumbprint == thumbprint))
                {
                    return true;
                }

                // A placeholder was never tracked, so removing it would fail.
                if (!isEphemeralKey)
                {
                    context.Keys.Remove(databaseEntry);
                }

                // Create a new wildcard key
                var key = context.Keys.Create();
                key.Address = "*@" + address.Domain;
                key.Thumbprint = databaseEntry.Thumbprint;
                key.KeyType = databaseEntry.KeyType;

                context.Keys.Add(key);

                // The subclass decides the new wildcard's active state against the domain's
                // existing wildcard entries loaded above.
                SelectActiveKey(key, list);

                var obsoleteKeys = await context.Keys.Where(k => k.Thumbprint == thumbprint && !k.Address.StartsWith("*") && k.Address.EndsWith("@" + address.Domain)).ToListAsync();
                // Taken before removal and saving, so that the addresses whose active key is going
                // away can be given a new one afterwards.
                var invalidKeys = obsoleteKeys.Where(IsActiveKeyForAddress).ToArray();

                context.Keys.RemoveRange(obsoleteKeys);

                // The first save commits the wildcard and the removals, so the subclass selects
                // active keys against the new state.
                await context.SaveChangesAsync();

                var invalidAddresses = invalidKeys.Select(k => EmailAddress.Parse(k.Address)).ToArray();
                // Signing and encryption are selected separately, each for the same set of
                // addresses.
                await SelectActiveKeyForAddressesAsync(invalidAddresses, KeyOperation.Signing, context);
                await SelectActiveKeyForAddressesAsync(invalidAddresses, KeyOperation.Encryption, context);

                await context.SaveChangesAsync();
                // The event is raised only after both saves have succeeded.
                RaiseKeyChangedEvent(new KeyStoreChangedEventArgs(KeyStoreChangeAction.Update, address, CreateKeyReference(key)));

                // A replicated promotion is not sent on, so it does not bounce between roles.
                if (reason == KeyUpdateReason.ConfigurationChanged)
                {
                    _ReplicationService.Replicate(new PromotePersonalToDomainCertificateReplicationArtifact(address, thumbprint, databaseEntry.KeyType, KeyStoreId));
                }

                return true;
            }
        }

        /// <summary>
        /// Create builds an entity without adding it to the context. It only carries the thumbprint
        /// and type for the wildcard and is never saved.
        /// </summary>
        private static TDatabaseKey GetEphemeralKey(EmailAddress address, string thumbprint, KeyType keyType, TDatabaseContext context, out bool keyIsEphemeral)
        {
            var domainKey = context.Keys.Create();
            domainKey.Address = address.Address;
            domainKey.Thumbprint = thumbprint;
            domainKey.KeyType = keyType;

            keyIsEphemeral = true;

            return domainKey;
        }

        /// <summary>
        /// Looks the PGP key up in the store that matches this keystore. A key that is not there
        /// supports no operation.
        /// </summary>
        protected ValidKeyOperations ValidatePgpKey(string thumbprint)
        {
            if (thumbprint.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(thumbprint));
            }

            var key = _CertificateService.FindPgpKeyByFootPrint(thumbprint, AssociatedStoreId);

            if (key == null)
            {
	            return ValidKeyOperations.None;
            }

            return ValidatePgpKey(key);
        }

        /// <summary>
        /// An invalid key yields None. Otherwise the capabilities of all its key summaries are
        /// ORed. Example: one summary that can sign and another that can encrypt give Signing |
        /// Encryption.
        /// </summary>
        protected static ValidKeyOperations ValidatePgpKey([NotNull] IPgpKey key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            if (!key.IsValid())
            {
                return ValidKeyOperations.None;
            }

            return key.KeyInfo.PgpKeySummaries.Aggregate(ValidKeyOperations.None, (value, keyInfo) =>
                                                                                   {
                                                                                       var newValue = value;

                                                                                       if (keyInfo.CanSign)
                                                                                       {
                                                                                           newValue |= ValidKeyOperations.Signing;
                                                                                       }

                                                                                       if (keyInfo.CanEncrypt)
                                                                                       {
                                                                                           newValue |= ValidKeyOperations.Encryption;
                                                                                       }

                                                                                       return newValue;
                                                                                   });
        }

        /// <summary>
        /// Returns one grouping per input address, in input order. Addresses without entries get an
        /// EmptyGrouping. Only exact address entries match, so domain wildcard entries are not
        /// included.
        /// </summary>
        public async Task<IEnumerable<IGrouping<EmailAddress, TMailKeyReference>>> GetKeysForAddressesAsync([NotNull] IEnumerable<EmailAddress> addresses)
        {
            if (addresses == null)
            {
                throw new ArgumentNullException(nameof(addresses));
            }

            using (Trace.StartOperation("Getting keys for addresses"))
            {
                using (var context = CreateDbContext())
                {
                    // Materialized because the addresses are enumerated twice, once for the query
                    // and once for the join.
                    addresses = addresses.MaterializeIfRequired();
                    var addressSet = addresses.Select(a => a.Address);

                    // Read-only, so the entities are not tracked.
                    var databaseKeys = await context.Keys.AsNoTracking()
                                                    .Where(k => addressSet.Contains(k.Address))
                                                    .ToListAsync();

                    // Grouped by the parsed EmailAddress so the join below can match on
                    // EmailAddress equality with the input addresses.
                    var keys = databaseKeys.Select(k => new { EmailAddress = EmailAddress.Parse(k.Address), KeyInfo = CreateKeyReference(k) })
                                           .GroupBy(k => k.EmailAddress, k => k.KeyInfo);

                    // The left outer join gives a null group for addresses without entries, and
                    // that null is replaced by an empty grouping keyed by the address.
                    return addresses.LeftOuterJoin(keys, e => e, k => k.Key, (address, entries) => new { address, entries })
                                    .Select(entry => entry.entries ?? new EmptyGrouping(entry.address));
                }
            }
        }

        /// <summary>
        /// Shares the trace of the non-generic KeyStore class.
        /// </summary>
        protected readonly InfiniTec.Diagnostics.Trace Trace = KeyStore.Trace;
        /// <summary>
        /// One shared empty result, returned when an address has no PGP entries.
        /// </summary>
        private readonly IReadOnlyCollection<IPgpKey> _EmptyPgpKeySet = new List<IPgpKey>();

        /// <summary>
        /// The processing switch has no case for None, so an item with None is skipped once its
        /// thumbprint has been recorded.
        /// </summary>
        private enum ChangeAction
        {
	        None,
	        Add,
	        Update,
	        Remove
        }

		/// <summary>
		/// Reconciles the entries for one key with its current address list without saving. It
		/// loads the entries for the key's addresses and for its thumbprint, then joins them by
		/// address. Example: key T with addresses a and b, against stored a/T, b/U and c/T: a is
		/// kept, b/T is added with SelectActiveKey against b/U, and c/T is removed. It returns an
		/// Add or Remove event for each change.
		/// </summary>
		private async Task<IEnumerable<KeyStoreChangedEventArgs>> AddKey([NotNull] KeyReferenceInfo key, [NotNull] TDatabaseContext context)
		{
			if (key == null)
			{
				throw new ArgumentNullException(nameof(key));
			}

            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var keyAddresses = key.Addresses.Select(e => e.Address);

            var databaseKeys = await context.Keys.Where(e => keyAddresses.Contains(e.Address) || e.Thumbprint == key.Thumbprint)
                                                .ToListAsync();
            var changes = new List<KeyStoreChangedEventArgs>();

            var keyData = databaseKeys.Select(dbKey => new
            {
                dbKey,
                address = EmailAddress.Parse(dbKey.Address)
            }).GroupBy(a => a.address, a => a.dbKey)
             .Select(groupedKey => groupedKey);

            foreach (var entry in key.Addresses.FullOuterJoin(keyData, a => a, db => db.Key, (a, db) => new { KeyAddress = a, Database = db }))
            {
                // The address belongs to the key but has no entry with this thumbprint, so a new
                // entry is created for it.
                if (entry.KeyAddress != null && (entry.Database == null || entry.Database.All(k => k.Thumbprint != key.Thumbprint)))
                {
                    var databaseEntry = context.Keys.Create();
                    databaseEntry.Address = entry.KeyAddress.Address;
                    databaseEntry.Thumbprint = key.Thumbprint;
                    databaseEntry.KeyType = key.KeyType;

                    SelectActiveKey(databaseEntry, entry.Database);

                    context.Keys.Add(databaseEntry);
                    changes.Add(new KeyStoreChangedEventArgs(KeyStoreChangeAction.Add, entry.KeyAddress, CreateKeyReference(databaseEntry)));
                }

                // The address is stored but no longer belongs to the key, so its entries with this
                // thumbprint are removed.
                if (entry.KeyAddress == null && entry.Database != null)
                {
                    var keys = entry.Database.Where(k => k.Thumbprint.Equals(key.Thumbprint, StringComparison.OrdinalIgnoreCase)).MaterializeIfRequired();

					changes.AddRange(keys.Select(k => new KeyStoreChangedEventArgs(KeyStoreChangeAction.Remove, EmailAddress.Parse(k.Address), CreateKeyReference(k))));
                    context.Keys.RemoveRange(keys);
                }
            }

            return changes;
		}

        /// <summary>
        /// Resolved on the first CreateDbContext call.
        /// </summary>
        private readonly Lazy<IDatabaseService> _DatabaseService;

        /// <summary>
        /// Validate the certificate.
        /// </summary>
        /// <param name="certificate">The certificate to validate.</param>
        /// <param name="trace">The trace used for logging.</param>
        /// <param name="keyOperation">The key operation that should be validated.</param>
        /// <returns>The operations the certificate can be used for.</returns>
        protected ValidKeyOperations ValidateCertificate([CanBeNull] X509Certificate2 certificate, InfiniTec.Diagnostics.Trace trace, KeyOperation? keyOperation = null)
		{
			// A missing certificate supports no operation.
			if (certificate == null)
			{
				return ValidKeyOperations.None;
			}

			// With no operation given, no key usage is required. Encryption requires
			// KeyEncipherment, and every other operation requires DigitalSignature.
			var flags = X509KeyUsageFlags.None;

			if (keyOperation.HasValue)
			{
				switch (keyOperation.Value)
				{
					case KeyOperation.Encryption:
						flags = X509KeyUsageFlags.KeyEncipherment;
						break;
					default:
						flags = X509KeyUsageFlags.DigitalSignature;
						break;
				}
			}

			// Validates the chain at the local machine with online revocation checks over the
			// entire chain, passing a mask of all chain status flags except OfflineRevocation and
			// RevocationStatusUnknown. Any result other than NoError means no operation is valid.
			var result = CertificateValidator.Value.TryValidateCertificate(certificate, CertificateStoreLocation.LocalMachine, trace, flags, ~(X509ChainStatusFlags.OfflineRevocation | X509ChainStatusFlags.RevocationStatusUnknown), X509RevocationMode.Online, X509RevocationFlag.EntireChain);

			if (result != X509ChainStatusFlags.NoError)
			{
				return ValidKeyOperations.None;
			}

			// Once the chain is accepted, encryption needs an email encryption certificate, and
			// signing also needs the private key. Example: a recipient's public certificate with
			// both usages gives Encryption only.
			var newResult = ValidKeyOperations.None;

			if (certificate.IsEmailEncryptionCertificate())
			{
				newResult |= ValidKeyOperations.Encryption;
			}

			if (certificate.HasPrivateKey && certificate.IsEmailSigningCertificate())
			{
				newResult |= ValidKeyOperations.Signing;
			}

			return newResult;
		}

        /// <summary>
        /// Applies the key updates and removals received from the other role.
        /// </summary>
        /// <param name="data">The received replication data.</param>
        /// <returns>The ids of the processed artifacts.</returns>
        protected IEnumerable<Guid> ProcessKeySynchronization<T>([NotNull] ReplicationData<T> data) where T : KeystoreKeyUpdateReplicationArtefact
        {
            // Only the last artefact of the batch is applied, but the ids of all artefacts are
            // returned, so earlier ones are acknowledged with it. Last throws on an empty batch.
            using (Trace.StartOperation("Processing key updates from other role"))
            {
                var lastItem = data.Artefacts.Last();
                // Disposed in the finally block. All updates and removals are written by the
                // single SaveChanges below.
                var dbContext = CreateDbContext();

                try
                {

                    foreach (var certificateUpdateEntry in lastItem.Artifact.Updates)
                    {
                        Trace.Verbose("Looking up key {0}/{1}", certificateUpdateEntry.Identifier.Address.Address, certificateUpdateEntry.Identifier.Thumbprint);
                        // An update for an unknown address and thumbprint creates the entry first,
                        // so updates also add keys.
                        var databaseEntry = dbContext.Keys.Find(certificateUpdateEntry.Identifier.Address.Address, certificateUpdateEntry.Identifier.Thumbprint);

                        if (databaseEntry == null)
                        {
                            Trace.Verbose("Entry not found. Creating it.");
                            databaseEntry = dbContext.Keys.Create();
                            databaseEntry.Address = certificateUpdateEntry.Identifier.Address.Address;
                            databaseEntry.Thumbprint = certificateUpdateEntry.Identifier.Thumbprint;
                            databaseEntry.KeyType = certificateUpdateEntry.KeyType;

                            dbContext.Keys.Add(databaseEntry);
                        }

                        Trace.Verbose("Updating database entry.");
                        UpdateDatabaseEntry(certificateUpdateEntry, databaseEntry);
                    }

                    Trace.Verbose("Processing database removals.");
                    foreach (var certificationRemoveEntry in lastItem.Artifact.Removals)
                    {
                        Trace.Verbose("Removing key {0} for {1}", certificationRemoveEntry.Thumbprint, certificationRemoveEntry.Address);
                        // A removal for an entry that does not exist is skipped.
                        var databaseEntry = dbContext.Keys.Find(certificationRemoveEntry.Address.Address, certificationRemoveEntry.Thumbprint);

                        if (databaseEntry != null)
                        {
                            dbContext.Keys.Remove(databaseEntry);
                        }
                    }


                    dbContext.SaveChanges();
                }
                finally
                {
                    dbContext?.Dispose();
                }

                // Returned lazily after the context is disposed. Only the artefact ids are read.
                return data.Artefacts.Select(e => e.Id);
            }
        }

        /// <summary>
        /// Pairs every stored entry, read untracked, with the KeyStatus the subclass builds for it,
        /// for comparison with a remote role.
        /// </summary>
        private IEnumerable<(TDatabaseKey key, KeyStatus status)> GetPartnerSettingsStatus()
        {
            using (var context = CreateDbContext())
            {
                using (Trace.StartOperation("Getting key settings"))
                {
                    var statuses = context.Keys.AsNoTracking()
                                               .AsEnumerable()
                                               .Select(e => (key: e, status: CreateKeyStatus(e)))
                                               .Execute();
                    return statuses;
                }
            }
        }

	    /// <summary>
	    /// An iterator, so nothing runs until the caller enumerates it. Incoming requests are
	    /// grouped by GatewayRoleKey and only the last request per role is used. For each role one
	    /// artifact is built with the local statuses to send and the remote identifiers to delete.
	    /// </summary>
	    protected IEnumerable<(string, ReplicationArtifact)> GetKeyStoreSynchronizationArtifacts<T>([NotNull] ReplicationData<T> data) where T : KeystoreKeyAlignmentReplicationArtefact
        {
            using (Trace.StartOperation("Processing partner settings sync request"))
            {
                var updatedData = data.Artefacts
                                      .GroupBy(a => a.GatewayRoleKey, a => a.Artifact)
                                      .ToDictionary(a => a.Key, a => a.Last());

                // Loaded once and reused for every remote role in the batch.
                var status = GetPartnerSettingsStatus().MaterializeIfRequired();

                foreach (var data1 in updatedData)
                {
                    var remote = data1.Value.Status.ToArray();

                    // The join matches on identifier. A row is kept when either side is missing or
                    // when the active encryption flag, the active signing flag or the key type
                    // differ. Cluster then puts rows with a local entry among the updates and rows
                    // without one among the deletions. Example: remote-only X is deleted,
                    // local-only Y is sent, and Z with a different signing flag is sent with the
                    // local status.
                    var artifact = status.FullOuterJoin(remote, u => u.Item2.Identifier, u => u.Identifier, (local, gateway) => new { Local = local, Gateway = gateway })
                                         .Where(e => (e.Local.Item1 == null && e.Local.Item2 == null) || e.Gateway == null || e.Local.Item2.IsActiveEncryptionKey != e.Gateway.IsActiveEncryptionKey || e.Local.Item2.IsActiveSigningKey != e.Gateway.IsActiveSigningKey || e.Local.Item2.KeyType != e.Gateway.KeyType)
                                         .Cluster(e => e.Local.Item1 != null || e.Local.Item2 != null, (update, delete) => CreateSynchronizationArtifact(update.Select(e => e.Local.Item2), delete.Select(e => e.Gateway.Identifier)));

                    yield return (data1.Key, artifact);
                }
            }
        }

        /// <summary>
        /// Gets a list of all known keys.
        /// </summary>
        /// <returns>An enumerable containing the private settings.</returns>
        protected IEnumerable<KeyStatus> GetKeyStatus()
        {
            // ToList runs the query before the context is disposed.
            using (var context = CreateDbContext())
            {
                using (Trace.StartOperation("Retrieving cryptographic preferences"))
                {
                    return context.Keys.AsNoTracking()
                                       .AsEnumerable()
                                       .Select(CreateKeyStatus)
                                       .ToList();
                }
            }
        }

        /// <summary>
        /// Builds the status used both for alignment artifacts and for the comparison with a remote
        /// role.
        /// </summary>
        [NotNull]
        protected abstract KeyStatus CreateKeyStatus([NotNull] TDatabaseKey key);

        /// <summary>
        /// This function creates sends the current key status and requests the status of the remote
        /// role so that we can synchronize both sides.
        /// </summary>
        protected void SendKeysAlignmentRequest()
        {
            // Any exception from building or sending the request is logged as a warning and not
            // rethrown, so callers never see it.
            using (var operation = Trace.StartOperation("Synchronizing keys"))
            {
                try
                {
                    Trace.Verbose("Sending current status");
                    _ReplicationService.Replicate(CreateKeyStoreAlignmentRequestArtifact());
                }
                catch (Exception e)
                {
                    Trace.ExceptionAsWarning(7874, e, "An attempt to synchronize the partner settings failed. Another attempt will be made in two hours.");
                }
            }
        }

        /// <summary>
        /// Promotions for another store id are ignored. Private maps to the private certificate
        /// store and every other id maps to the public one.
        /// </summary>
        protected abstract KeyStoreId KeyStoreId { get; }

        /// <summary>
        /// Used to find the addresses that lose their active key when entries are removed or
        /// promoted.
        /// </summary>
        protected abstract bool IsActiveKeyForAddress(TDatabaseKey key);

        /// <summary>
        /// An iterator. Each promotion for this store runs synchronously as the replication service
        /// enumerates the result, and its id is yielded. Artefacts for other stores are not
        /// yielded.
        /// </summary>
        internal IEnumerable<Guid> ProcessReplicatedPromotion([NotNull] ReplicationData<PromotePersonalToDomainCertificateReplicationArtifact> data)
        {
            foreach (var key in data.Artefacts)
            {
                if (key.Artifact.KeyStoreId == KeyStoreId)
                {
                    // With reason Replicated the promotion never returns false, so the id is
                    // yielded once the call completes.
                    TryPromotePersonalToDomainKeyAsync(key.Artifact.Address, key.Artifact.Thumbprint, key.Artifact.KeyType, KeyUpdateReason.Replicated).ConfigureAwait(false).GetAwaiter().GetResult();

                    yield return key.Id;
                }
            }
        }

        /// <summary>
        /// Called after a save, with the addresses that need a new active key for one operation.
        /// </summary>
        protected abstract Task SelectActiveKeyForAddressesAsync([NotNull] IEnumerable<EmailAddress> addressesWithoutActiveKey, KeyOperation keyOperation, TDatabaseContext context);
        protected abstract Task<IEnumerable<EmailAddress>> GetAddressesWithoutActiveCertificate(KeyOperation keyOperation, TDatabaseContext context);

        /// <summary>
        /// Sets the new entry's active state given the existing entries it competes with.
        /// </summary>
        protected abstract void SelectActiveKey([NotNull] TDatabaseKey newEntry, [NotNull] IEnumerable<TDatabaseKey> existingKeys);

        protected abstract Task<IReadOnlyCollection<X509Certificate2>> GetActiveEncryptionCertificatesAsync([NotNull] EmailAddress address, CancellationToken cancellationToken, Expression<Func<TDatabaseKey, bool>> predicate = null);

        /// <summary>
        /// Called right after a lookup has disabled a key, so the change reaches other roles.
        /// </summary>
        protected abstract void ReplicateKeyChange(KeyOperation keyOperation, TDatabaseKey activeKey, KeyType keyType);

        protected abstract TMailKeyReference CreateKeyReference(TDatabaseKey key);

	    /// <summary>
	    /// Runs ProcessPendingOperationsAsync for queued items. Every handler waits for it to
	    /// complete before returning.
	    /// </summary>
	    [NotNull]
	    private AsyncRunner<KeyReferenceInfo> KeyProcessor { get; }

	    /// <summary>
	    /// Decides which certificate store lookups, removal events and import rules use for this
	    /// keystore.
	    /// </summary>
	    private CertificateStoreId AssociatedStoreId
	    {
		    get
		    {
			    if (KeyStoreId != KeyStoreId.Private)
			    {
				    return CertificateStoreId.Public;
			    }

			    return CertificateStoreId.Private;
		    }
	    }

	    /// <summary>
	    /// Applies one batch, handling each thumbprint once with case ignored, and the first item
	    /// wins. Example: Add T followed by Remove t in the same batch processes only the Add.
	    /// Events are raised only after both saves succeed. Exceptions are logged and not rethrown,
	    /// so a failed batch raises no events.
	    /// </summary>
	    private async Task ProcessPendingOperationsAsync([NotNull] IEnumerable<KeyReferenceInfo> keysInfos)
	    {
		    if (keysInfos == null)
		    {
			    throw new ArgumentNullException(nameof(keysInfos));
		    }

		    try
		    {
			    HashSet<string> processedFingerprints = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			    var events = new List<KeyStoreChangedEventArgs>();
			    var addresses = new HashSet<EmailAddress>();
			    var personalCertificateAddresses = new HashSet<EmailAddress>();

			    using (var context = CreateDbContext())
			    {
				    foreach (var key in keysInfos)
				    {
					    if (processedFingerprints.Contains(key.Thumbprint))
					    {
						    continue;
					    }

					    processedFingerprints.Add(key.Thumbprint);
					    // Add and Update share AddKey, which also removes entries for addresses
					    // the key no longer lists.
					    switch (key.Action)
					    {
						    case ChangeAction.Add:
						    case ChangeAction.Update:
							{
								events.AddRange(await AddKey(key, context));

								// Only personal certificates trigger a new selection of active keys.
								if (key.CertificateType == CertificateType.Personal)
								{
									// The first set is later used for signing and the second for
									// encryption.
									addresses.AddRange(await GetAddressesWithoutActiveCertificate(KeyOperation.Signing, context), true);
									personalCertificateAddresses.AddRange(await GetAddressesWithoutActiveCertificate(KeyOperation.Encryption, context), true);
								}
								break;
							}
						    case ChangeAction.Remove:
							{
								Trace.Verbose("Removing keys with this thumbprints from the database: {0}", key.Thumbprint);
								// Every entry with this thumbprint goes, whatever its address.
								var foundKeys = await context.Keys.Where(k => k.Thumbprint == key.Thumbprint).ToListAsync();

								events.AddRange(foundKeys.Select(k => new KeyStoreChangedEventArgs(KeyStoreChangeAction.Remove, EmailAddress.Parse(k.Address), CreateKeyReference(k))));
								// Materialized because the same addresses feed both sets.
								var activeAddresses = foundKeys.Where(IsActiveKeyForAddress).Select(e => EmailAddress.Parse(e.Address)).MaterializeIfRequired();
								addresses.AddRange(activeAddresses, true);
								personalCertificateAddresses.AddRange(activeAddresses, true);

								context.Keys.RemoveRange(foundKeys);
								break;
							}
					    }
				    }

				    // Committed first so the subclass's selection sees the added and removed
				    // entries.
				    await context.SaveChangesAsync();

				    await SelectActiveKeyForAddressesAsync(addresses, KeyOperation.Signing, context);
				    await SelectActiveKeyForAddressesAsync(personalCertificateAddresses, KeyOperation.Encryption, context);

				    await context.SaveChangesAsync();

				    // Raised only after both saves have succeeded.
				    foreach (var keyStoreChangedEventArgse in events)
				    {
					    RaiseKeyChangedEvent(keyStoreChangedEventArgse);
				    }
			    }
		    }
		    catch (DbEntityValidationException e)
		    {
			    // Lists each failing property with its message, one per line.
			    Trace.Warning(8127, "One or more keys could not been processed due to validation errors. The following error(s) occured:\n{0}", e.EntityValidationErrors.Where(e1 => !e1.IsValid).SelectMany(e1 => e1.ValidationErrors, (r, error) => "\t- Property " + error.PropertyName + ": " + error.ErrorMessage).Join("\n"));
		    }
		    catch (Exception e)
		    {
			    Trace.ExceptionAsError(7744, e, "Failed to submit key updates to the database. Error: {0}", e.Message);
		    }
	    }

	    protected void RaiseKeyChangedEvent(KeyStoreChangedEventArgs e)
	    {
		    // Used by batch processing and by promotion.
		    KeyChanged.Raise(this, e);
	    }

	    #region event handlers
        /// <summary>
        /// Queues the importable changed PGP keys as Update items, drops items Create could not
        /// build and blocks until they are processed. Unlike the certificate handlers, it does not
        /// check the store id and queues even an empty batch.
        /// </summary>
        protected virtual void CertificateServiceOnPgpKeysChanged(object sender, PgpKeyCollectionEventArgs e)
        {
            KeyProcessor.Process(e.PgpKeys.Where(IsValidForImport).Select(k => KeyReferenceInfo.Create(k, ChangeAction.Update, Trace, cert => ValidateCertificate(cert, Trace)))
                                                                  .NotNull());
            KeyProcessor.WaitForCompletionAsync().ConfigureAwait(false).GetAwaiter().GetResult();
        }

        private void CertificateServiceOnPgpKeysAdded(object sender, PgpKeyCollectionEventArgs e)
        {
            // Same as the change handler, but the items carry Add.
            KeyProcessor.Process(e.PgpKeys.Where(IsValidForImport).Select(k => KeyReferenceInfo.Create(k, ChangeAction.Add, Trace, cert => ValidateCertificate(cert, Trace)))
                                                                  .NotNull());
            KeyProcessor.WaitForCompletionAsync().ConfigureAwait(false).GetAwaiter().GetResult();
        }

        private void CertificateOrPgpKeysServiceOnCertificatesOrPgpKeysRemoved(object sender, CertificateThumbprintCollectionEventArgs e)
        {
            // Removals from the other certificate store do not concern this keystore.
            if (e.StoreId != AssociatedStoreId)
            {
                return;
            }

            // Materialized so that Any and Process do not enumerate the source twice.
            var abc = e.Thumbprints.Select(thumbprint => KeyReferenceInfo.CreateForRemoval(thumbprint, Trace)).MaterializeIfRequired();

            if (abc.Any())
            {
                KeyProcessor.Process(abc);
                KeyProcessor.WaitForCompletionAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            }            
        }

        private void CertificateServiceOnCertificatesAdded(object sender, CertificateCollectionEventArgs e)
        {
            // Only importable certificates are queued, and an empty result queues nothing.
            var keysInfos = e.Certificates.Where(IsValidForImport).Select(k => KeyReferenceInfo.Create(k, ChangeAction.Add, Trace, cert => ValidateCertificate(cert, Trace)))
                             .NotNull().MaterializeIfRequired();
            
            if (keysInfos.Any())
            {
				KeyProcessor.Process(keysInfos);
				KeyProcessor.WaitForCompletionAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            }
        }
        #endregion

        /// <summary>
        /// In a private keystore, a personal certificate with email addresses must carry its
        /// private key. Every other certificate must have no private key. Example: a public
        /// keystore rejects a personal certificate that has a private key and accepts a recipient's
        /// public certificate.
        /// </summary>
        private bool IsValidForImport([NotNull] X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException(nameof(certificate));
            }

            if (certificate.GetAssociatedEmailAddresses().Any() && certificate.GetCertificateType() == CertificateType.Personal && AssociatedStoreId == CertificateStoreId.Private)
            {
                return certificate.HasPrivateKey;
            }

            return !certificate.HasPrivateKey;
        }

        private bool IsValidForImport([NotNull] IPgpKey key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            // A primary identity must exist, and a non-empty mail address may come from it or from
            // any additional identity.
            if (key.KeyInfo.Identity != null && key.KeyInfo.Identity.MailAddress.AsEnumerable().Concat(key.KeyInfo.AdditionalIdentities.Select(e => e.MailAddress)).Any(e => e.IsNotNullOrEmpty()) && AssociatedStoreId == CertificateStoreId.Private)
            {
                return key.KeyInfo.HasPrivateKey;
            }

            // Otherwise a PGP key is accepted only as a public key with a primary identity.
            return !key.KeyInfo.HasPrivateKey && key.KeyInfo.Identity != null;
        }

        protected TDatabaseContext CreateDbContext()
        {
            // Each call builds a new context that the caller must dispose. The first call resolves
            // the lazy database service.
            return _DatabaseService.Value.CreateDbContext<TDatabaseContext>();
        }

        /// <summary>
        /// Reads the PGP entries for the exact address and the domain wildcard, with an optional
        /// extra filter. Entries whose key is no longer in the store are deleted. Invalid keys are
        /// disabled through the callback and replicated. Valid keys are returned if they support
        /// the requested operation. When there are no entries at all, the shared empty set is
        /// returned without touching the store.
        /// </summary>
        protected async Task<IReadOnlyCollection<IPgpKey>> GetActivePgpKeysAsync([NotNull] EmailAddress address, KeyOperation keyOperation, Func<TDatabaseKey, bool> disableAction, CancellationToken cancellationToken, Expression<Func<TDatabaseKey, bool>> predicate = null)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            var result = new List<IPgpKey>();

            try
            {
                using (var context = CreateDbContext())
                {
                    IQueryable<TDatabaseKey> query = context.Keys.Where(k => (k.Address == address.Address || k.Address == "*@" + address.Domain) && k.KeyType == KeyType.Pgp);

                    if (predicate != null)
                    {
                        query = query.Where(predicate);
                    }

                    var databaseKeys = await query.OrderByDescending(k => k.Address).ToListAsync(cancellationToken);

                    if (!databaseKeys.Any())
                    {
                        return _EmptyPgpKeySet;
                    }

                    foreach (var databaseKey in databaseKeys)
                    {
                        var pgpKey = _CertificateService.FindPgpKeyByFootPrint(databaseKey.Thumbprint, AssociatedStoreId);

                        if (pgpKey == null)
                        {
                            context.Keys.Remove(databaseKey);
                        }
                        else if (pgpKey.IsValid())
                        {
                            // && binds tighter than ||, so each requested flag is checked against
                            // its own capability, and with both flags either one is enough.
                            // Example: Encryption requested and a summary that can only sign gives
                            // false.
                            if (pgpKey.KeyInfo.PgpKeySummaries.Any(x => keyOperation.HasFlag(KeyOperation.Encryption) && x.CanEncrypt || keyOperation.HasFlag(KeyOperation.Signing) && x.CanSign))
                            {
                                result.Add(pgpKey);
                            }
                            else
                            {
                                Trace.Verbose("The PGP key for {0} (Thumbprint {1}) can not be used for key operation '{2}'.", pgpKey.KeyInfo.Identity, pgpKey.KeyInfo.Footprint, keyOperation);
                            }
                        }
                        else
                        {
                            Trace.Warning(98235, "The PGP key for {0} (Thumbprint {1}) is not used and will be deactivated for {2} because the validation failed.", pgpKey.KeyInfo.Identity, pgpKey.KeyInfo.Footprint, keyOperation);
                            // The change is replicated whatever disableAction returns, unlike the
                            // X509 path.
                            disableAction(databaseKey);
                            ReplicateKeyChange(keyOperation, databaseKey, KeyType.Pgp);
                        }
                    }

                    if (context.ChangeTracker.HasChanges())
                    {
                        // Saved only when deletions or disable actions changed something, and
                        // saved so that this client's values win.
                        await context.SaveChangesClientWinsAsync(cancellationToken);
                    }
                }
            }
            catch (SqlException) when (cancellationToken.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            return result;
        }

        /// <summary>
        /// Prefers keys stored for the exact address. Domain wildcard keys are tried only when no
        /// exact key yields a valid certificate. Example: alice has only an expired certificate and
        /// the domain has a valid wildcard, so the wildcard is returned and alice's entry may be
        /// disabled on the way.
        /// </summary>
        protected async Task<IReadOnlyCollection<X509Certificate2>> GetActiveCertificatesAsync(EmailAddress address, KeyOperation keyOperation, Func<TDatabaseKey, bool> disableAction, CancellationToken cancellationToken, Expression<Func<TDatabaseKey, bool>> predicate = null)
        {
            Enum<KeyOperation>.EnsureValueIsDefined(keyOperation, false);

            using (var context = CreateDbContext())
            {
                IQueryable<TDatabaseKey> query = context.Keys.Where(k => (k.Address == address.Address || k.Address == "*@" + address.Domain) && k.KeyType == KeyType.X509);

                if (predicate != null)
                {
                    query = query.Where(predicate);
                }

                // Uses EmailAddress equality, so the wildcard entries fall into the domain group.
                var keys = (await query.ToArrayAsync(cancellationToken))
                    .Cluster(k => EmailAddress.Parse(k.Address).Equals(address), (matching, nonMatching) => new { AddressKeys = matching, DomainKeys = nonMatching });

                Trace.Verbose("Found {0} address keys and {1} domain keys for {2}.", keys.AddressKeys.Count, keys.DomainKeys.Count, address);

                // ToList runs the lazy iterator now, so its disable actions happen before the save
                // below.
                var result = GetActiveCertificates(keys.AddressKeys, keyOperation, disableAction).ToList();

                if (!result.Any())
                {
                    result = GetActiveCertificates(keys.DomainKeys, keyOperation, disableAction).ToList();
                }

                if (result.Any())
                {
                    // The builder is returned to its pool by ToStringAndFree.
                    var pooledBuilder = PooledStringBuilder.GetInstance();
                    var builder = pooledBuilder.Builder;
                    builder.AppendLine("Found and validated the following certificates:");
                    builder.AppendLine();

                    foreach (var certificate in result)
                    {
                        builder.AppendLineFormat("- {0}, thumbprint {1}.", certificate.Subject, certificate.Thumbprint);
                    }

                    Trace.Verbose(pooledBuilder.ToStringAndFree());
                }
                else
                {
                    Trace.Verbose("Did not find an active certificate.");
                }

                if (context.ChangeTracker.HasChanges())
                {
                    await context.SaveChangesAsync(cancellationToken);
                }

                return result;
            }
        }

        /// <summary>
        /// An iterator, so its argument checks run only on the first MoveNext. A certificate
        /// missing from both store locations is logged and skipped, and its entry is left in place.
        /// Invalid certificates are disabled, and only when disableAction returns true is the
        /// change logged and replicated.
        /// </summary>
        private IEnumerable<X509Certificate2> GetActiveCertificates([NotNull] IEnumerable<TDatabaseKey> keys, KeyOperation keyOperation, [NotNull] Func<TDatabaseKey, bool> disableAction)
        {
            if (keys == null)
            {
                throw new ArgumentNullException(nameof(keys));
            }

            Enum<KeyOperation>.EnsureValueIsDefined(keyOperation, false);

            if (disableAction == null)
            {
                throw new ArgumentNullException(nameof(disableAction));
            }

            foreach (var key in keys)
            {
                var certificate = _CertificateService.FindX509CertificateByThumbprint(key.Thumbprint, AssociatedStoreId, null, CertificateStoreLocations.CurrentUser | CertificateStoreLocations.LocalMachine);

                if (certificate == null)
                {
                    Trace.Warning(8882, "The certificate with the thumbprint {0} was not found in the certificate store {1}, although it's still mapped to {2}.", key.Thumbprint, AssociatedStoreId, key.Address);
                    continue;
                }

                Trace.Verbose("Got certificate {0} (Thumbprint {1}). Validating certificate", certificate.Subject, certificate.Thumbprint);
                var validOperations = ValidateCertificate(certificate, Trace, keyOperation);

                if (validOperations.IsValidFor(keyOperation))
                {
                    Trace.Verbose("The certificate is valid and can be used for {0}", keyOperation);
                    yield return certificate;
                }
                else if (disableAction(key))
                {
                    Trace.Warning(98234, "The certificate {0} (Thumbprint {1}) is not used and will be deactivated for {2} because the validation failed.\nThe certificate is valid for the following operations: {3}", certificate.Subject, certificate.Thumbprint, keyOperation, validOperations);
                    ReplicateKeyChange(keyOperation, key, KeyType.X509);
                }
            }
        }

        #region child classes
        /// <summary>
        /// A grouping with a key but no elements, for addresses that have no stored entries.
        /// </summary>
        private class EmptyGrouping : IGrouping<EmailAddress, TMailKeyReference>
        {
            public EmptyGrouping([NotNull] EmailAddress address)
            {
                Key = address;
            }

            public EmailAddress Key { get; }

            public IEnumerator<TMailKeyReference> GetEnumerator()
            {
                yield break;
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                yield break;
            }
        }

        /// <summary>
        /// Snapshot of one key taken when its event arrives. It carries what AddKey and the batch
        /// loop need: the thumbprint, addresses, certificate type, key type and action.
        /// </summary>
        private class KeyReferenceInfo
        {
            public string Thumbprint { get; }
            public IReadOnlyCollection<EmailAddress> Addresses { get; }
            public CertificateType CertificateType { get; }
            public KeyType KeyType { get; }
            public ValidKeyOperations ValidKeyOperations { get; }
            public ChangeAction Action { get; }

            private KeyReferenceInfo(string thumbprint, IReadOnlyCollection<EmailAddress> addresses, CertificateType certificateType, KeyType keyType, ValidKeyOperations validKeyOperations, ChangeAction action)
            {
                Thumbprint = thumbprint;
                Addresses = addresses;
                CertificateType = certificateType;
                KeyType = keyType;
                ValidKeyOperations = validKeyOperations;
                Action = action;
            }

			/// <summary>
			/// Leaves Addresses null, so removal items must only take the Remove branch, which
			/// reads just the thumbprint.
			/// </summary>
			private KeyReferenceInfo(string thumbprint)
			{
				Thumbprint = thumbprint;
				Action = ChangeAction.Remove;
			}

            /// <summary>
            /// Accepts an X509Certificate2 or an IPgpKey and returns null for anything else, which
            /// the handlers drop with NotNull. PGP keys use their footprint as thumbprint and
            /// CertificateType None. Because the batch re-selects active keys only for Personal
            /// certificates, a PGP add never starts that step.
            /// </summary>
            public static KeyReferenceInfo Create([NotNull] object key, ChangeAction action, [NotNull] InfiniTec.Diagnostics.Trace trace, [NotNull] Func<X509Certificate2, ValidKeyOperations> validateCertificate)
            {
                if (key == null)
                {
                    throw new ArgumentNullException(nameof(key));
                }

				if (trace == null)
				{
					throw new ArgumentNullException(nameof(trace));
				}

                if (!Enum.IsDefined(typeof(ChangeAction), action))
                {
                    throw new InvalidEnumArgumentException(nameof(action), (int) action, typeof(ChangeAction));
                }

                var cert = key as X509Certificate2;
                var pgpKey = key as IPgpKey;

                if (cert == null)
                {
                    if (pgpKey == null)
                    {
                        return null;
                    }

	                // The primary and additional identities are converted to addresses, and empty
	                // ones are dropped.
	                return new KeyReferenceInfo(pgpKey.KeyInfo.Footprint, pgpKey.KeyInfo.Identity.AsEnumerable().Concat(pgpKey.KeyInfo.AdditionalIdentities).Select(e => (EmailAddress)e).Where(e => e.IsNotNullOrEmpty()).MaterializeIfRequired(), CertificateType.None, KeyType.Pgp, ValidatePgpKey(pgpKey), action);
                }

	            return new KeyReferenceInfo(cert.Thumbprint, cert.GetAssociatedEmailAddresses(), cert.GetCertificateType(), KeyType.X509, validateCertificate(cert), action);
            }

			public static KeyReferenceInfo CreateForRemoval([NotNull] string thumbprint, [NotNull] InfiniTec.Diagnostics.Trace trace)
			{
				if (trace == null)
				{
					throw new ArgumentNullException(nameof(trace));
				}

                if (thumbprint.IsNullOrEmpty())
				{
					throw new ArgumentNullException(nameof(thumbprint));
				}

				// Logs the current stack trace with the thumbprint at verbose level.
				trace.Verbose("Creating removal key reference for thumbprint {0}.\nStacktrace:\n{1}", thumbprint, Environment.StackTrace);
				return new KeyReferenceInfo(thumbprint);
			}
        }
        #endregion
    }
}
