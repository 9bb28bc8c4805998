/*
 * Keeps an in-memory copy of sender address rewriting rules that are stored in a database table,
 * and keeps that copy in step with the database and with replication partners. Initialize loads
 * every row into three maps, which are swapped in together under one lock. Outgoing mail then
 * looks up a rule by recipient pattern and sender. Inbound mail uses a reverse map from an
 * external address back to an internal one. TryAdd and Remove change the database and the maps
 * under one write lock and forward each change as a replication artefact. Artefacts that arrive
 * from partners go through those same add and remove paths.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Core;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Threading;

using InfiniTec;
using InfiniTec.Collection.Generic;
using InfiniTec.Diagnostics;

using JetBrains.Annotations;

using Brarebex.Collections.Generic;
using Brarebex.Net;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Legal;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Security;

namespace Brarebex.EvdaDor.MailRouting
{
    /// <summary>
    /// Derived classes supply the concrete type and can use the protected helpers for replication
    /// artefacts, hashes and tracing. All three cache fields must be read or replaced only while
    /// _Lock is held.
    /// </summary>
    [UsedImplicitly]
    public abstract class AddressRewritingManagementService : IAddressRewritingManagementService
    {
        private readonly IDatabaseService _Database;
        private readonly IDatabaseMonitor _DatabaseMonitor;
        private readonly ILegallyCompliantMailService _LegallyCompliantMailService;
        private readonly IReplicationService _ReplicationService;

        /// <summary>
        /// Rules for the ForEveryone and ForDomain restriction types. The outer key is the
        /// recipient pattern: "*" for everyone, or the rule's custom recipient pattern. The inner
        /// key is the internal sender address, so each pattern holds at most one rule per sender.
        /// </summary>
        private Dictionary<string, Dictionary<EmailAddress, AddressRewritingEntry>> _AddressCache =
            new Dictionary<string, Dictionary<EmailAddress, AddressRewritingEntry>>();

        /// <summary>
        /// Rules of type ForDemail, keyed by internal sender address. They are kept apart because
        /// lookups for De-Mail recipients ignore recipient patterns entirely.
        /// </summary>
        private Dictionary<EmailAddress, AddressRewritingEntry> _DeMailEntries =
            new Dictionary<EmailAddress, AddressRewritingEntry>();

        /// <summary>
        /// Maps an external address to the internal address that inbound mail for it should reach.
        /// This is the original address for ReverseRewriteMail rules and the alternative address
        /// for OnlyRewriteMail rules; rules with any other behaviour add nothing here.
        /// </summary>
        private Dictionary<EmailAddress, EmailAddress> _AddressReverseCache =
            new Dictionary<EmailAddress, EmailAddress>();

        /// <summary>
        /// Readers take the read lock, and every change or swap of the cache fields takes the write
        /// lock. In TryAdd and Remove, database calls run inside the write lock, so lookups wait
        /// until those calls finish.
        /// </summary>
        private readonly ReaderWriterLockSlim _Lock = new ReaderWriterLockSlim();
        private readonly Trace _Trace = new Trace("Brarebex.EvdaDor.MailRouting.AddressRewritingManagementService");

        protected AddressRewritingManagementService(
            [NotNull] IDatabaseService database,
            [NotNull] IDatabaseMonitor databaseMonitor,
            [NotNull] ILegallyCompliantMailService legallyCompliantMailService,
            IReplicationService replicationService,
            [NotNull] IDiagnosticsService diagnosticsService)
        {
            if (diagnosticsService == null)
            {
                throw new ArgumentNullException(nameof(diagnosticsService));
            }

            _Database = database ?? throw new ArgumentNullException(nameof(database));
            _DatabaseMonitor = databaseMonitor ?? throw new ArgumentNullException(nameof(databaseMonitor));
            _LegallyCompliantMailService = legallyCompliantMailService ?? throw new ArgumentNullException(nameof(legallyCompliantMailService));
            _ReplicationService = replicationService;

            // The trace is registered before the replication subscriptions are made, so messages
            // from handlers that fire early already have a category.
            diagnosticsService.RegisterTraceCategory("Addressrewriting management service", Trace);

            // The two artefact handlers and the partner event are wired once, here, for the life
            // of the service. Each handler passes a replicate flag that depends on the current
            // role.
            _ReplicationService
                .SubscribeTo<AddAddressRewritingEntryReplicationArtifact>(ProcessAddedReplicationArtefacts)
                .SubscribeTo<RemoveAddressRewritingEntryReplicationArtifact>(ProcessRemovedReplicationArtefacts)
                .ReplicationPartnerAdded += OnReplicationPartnerAdded;
        }

        protected Trace Trace => _Trace;

        /// <summary>
        /// The method is a lazy iterator, so an artefact is removed only when the replication
        /// service enumerates the returned ids. Each id is yielded after its removal has finished.
        /// </summary>
        private IEnumerable<Guid> ProcessRemovedReplicationArtefacts(ReplicationData<RemoveAddressRewritingEntryReplicationArtifact> artefacts)
        {
            foreach (ArtifactInfo<RemoveAddressRewritingEntryReplicationArtifact> artefact in artefacts.Artefacts)
            {
                RemoveAddressRewritingEntryReplicationArtifact removeAddressRewritingEntryReplicationArtifact = artefact.Artifact;

                // A rule is removed only if all six fields match the artefact. The change is
                // forwarded again only when this node runs in the Intranet role; in every other
                // role it is applied locally and not replicated further.
                Remove(
                    e => e.InternalAddress == removeAddressRewritingEntryReplicationArtifact.InternalAddress &&
                         e.ExternalAddress == removeAddressRewritingEntryReplicationArtifact.ExternalAddress &&
                         e.CustomRecipientRestriction == removeAddressRewritingEntryReplicationArtifact.CustomRecipientDomainRestriction &&
                         e.RecipientRestrictionType == removeAddressRewritingEntryReplicationArtifact.RecipientRestrictionType &&
                         e.AlternativeInternalAddress == removeAddressRewritingEntryReplicationArtifact.AlternativeInternalAddress &&
                         e.InboundMailRewritingBehavior == removeAddressRewritingEntryReplicationArtifact.InboundMailRewritingBehavior,
                    ServiceManagement.CurrentRole == EvdaDorRoles.Intranet);
                yield return artefact.Id;
            }
        }

        /// <summary>
        /// Also lazy: each entry is added when the caller reaches its id. The id is yielded
        /// whatever TryAdd returns, so an entry rejected as a duplicate or conflict still counts as
        /// processed.
        /// </summary>
        private IEnumerable<Guid> ProcessAddedReplicationArtefacts(ReplicationData<AddAddressRewritingEntryReplicationArtifact> artefacts)
        {
            foreach (ArtifactInfo<AddAddressRewritingEntryReplicationArtifact> artefact in artefacts.Artefacts)
            {
                AddAddressRewritingEntryReplicationArtifact addAddressRewritingEntryReplicationArtifact = artefact.Artifact;

                // The fifth argument, the database id, is passed as null here. The entry therefore
                // does not carry the id of the sending side's row.
                var entry = new AddressRewritingEntry(
                    addAddressRewritingEntryReplicationArtifact.InternalAddress,
                    addAddressRewritingEntryReplicationArtifact.ExternalAddress,
                    addAddressRewritingEntryReplicationArtifact.RecipientRestrictionType,
                    addAddressRewritingEntryReplicationArtifact.CustomRecipientDomainRestriction,
                    null,
                    addAddressRewritingEntryReplicationArtifact.IsAutomaticEntry,
                    addAddressRewritingEntryReplicationArtifact.InboundMailRewritingBehavior,
                    addAddressRewritingEntryReplicationArtifact.AlternativeInternalAddress);

                // TryAdd returns Success for an identical rule that already exists, so receiving
                // the same artefact twice leaves one entry.
                TryAdd(entry, ServiceManagement.CurrentRole == EvdaDorRoles.Intranet);

                yield return artefact.Id;
            }
        }

        private void OnReplicationPartnerAdded(object sender, ReplicationPartnerAddedEventArgs e)
        {
            // Only a partner that was just added receives the full set of rules. Other reasons for
            // the event are ignored.
            if (e.Reason != ReplicationReason.Addition)
            {
                return;
            }

            // Under the read lock, an add artefact for every cached rule, De-Mail rules included,
            // is sent to the new partner through the event args. The cache therefore cannot change
            // while the full set is being sent.
            _Lock.Read(
                () =>
                {
                    _AddressCache
                        .SelectMany(recipientGroup => recipientGroup.Value, (recipientGroup, entry) => entry.Value)
                        .Concat(_DeMailEntries.Select(d => d.Value))
                        .Foreach(entry => { e.Replicate(GetAddReplicationArtefact(entry)); });
                });
        }

        public void Remove(EmailAddress address)
        {
            // Removes every rule whose internal address is the given address, in all buckets, and
            // replicates each removal.
            Remove(
                a => a.InternalAddress == address,
                true);
        }

        /// <summary>
        /// Returns the rule that rewrites this sender for this recipient, or null if there is none.
        /// The De-Mail check on the recipient domain decides which of the two stores is searched.
        /// </summary>
        public AddressRewritingEntry GetRewritingEntryOrNull(EmailAddress sender, EmailAddress recipient)
        {
            string recipientDomain = recipient.Domain;
            string recipientAddress = recipient.Address;

            Trace.Verbose(
                "Trying to get a rewriting entry for {0} and the target {1}.",
                sender.Address,
                recipientAddress);

            AddressRewritingEntry result =
                _Lock.Read(
                        () =>
                        {
                            if (_LegallyCompliantMailService.IsDeMailAddressOrDomain(recipientDomain) == false)
                            {
                                return _AddressCache
                                    .OrderBy(
                                        e =>
                                        {
                                            switch (e.Key)
                                            {
                                                case "*":
                                                    return 2;

                                                default:
                                                {
                                                    if (e.Key.StartsWith("*@", StringComparison.Ordinal))
                                                    {
                                                        return 1;
                                                    }

                                                    return 0;
                                                }
                                            }
                                        })
                                    .Where(entry => recipientAddress.MatchesWildcardPattern(entry.Key))
                                    .Select(entry => entry.Value)
                                    .Select(bucket => bucket.TryGetValue(sender, out AddressRewritingEntry bucketEntry) ? bucketEntry : null)
                                    .FirstOrDefault(candidate => candidate != null);
                            }

                            // De-Mail recipients use only the De-Mail store, keyed by sender
                            // alone. A rule in the pattern buckets never applies to them.
                            return _DeMailEntries.TryGetValue(sender, out AddressRewritingEntry deMailEntry) ? deMailEntry : null;
                        });

                if (result != null)
                {
                    Trace.Verbose(
                        "Found an address rewriting entry. New sender is {0}.",
                        result.ExternalAddress);
                    return result;
                }

                Trace.Verbose("No address rewriting entry found.");
                return null;
        }

        public bool TryMapExternalAddressToInternalAddress(EmailAddress externalAddress, out EmailAddress internalAddress)
        {
            EmailAddress address = null;
            // An out parameter cannot be set inside a lambda, so the value found is passed through
            // the captured local instead.
            bool result = _Lock.Read(() => _AddressReverseCache.TryGetValue(externalAddress, out address));

            internalAddress = address;

            return result;
        }

        public IEnumerable<AddressRewritingEntry> GetRewritingEntries()
        {
            // ToList runs inside the read lock. Callers get a snapshot that later adds or removes
            // do not change.
            return _Lock.Read(
                () =>
                    _AddressCache.SelectMany(recipientGroup => recipientGroup.Value, (recipientGroup, entry) => entry.Value).Concat(_DeMailEntries.Select(e => e.Value)).ToList());
        }

        /// <summary>
        /// Loads the cache from the database. On a SQL, Entity Framework or invalid-operation
        /// error, it waits for the database monitor to report a restored connection and then tries
        /// again. The old cache stays in place until a load succeeds. A conflicting mapping, which
        /// CacheEntry raises as InvalidOperationException, also lands in this retry path.
        /// </summary>
        public void Initialize()
        {
            try
            {
                UpdateCache();
            }
            catch (SqlException)
            {
                _DatabaseMonitor.ConnectionRestored += DatabaseOnDatabaseConnectionRestored;
            }
            catch (EntityException)
            {
                _DatabaseMonitor.ConnectionRestored += DatabaseOnDatabaseConnectionRestored;
            }
            catch (InvalidOperationException)
            {
                _DatabaseMonitor.ConnectionRestored += DatabaseOnDatabaseConnectionRestored;
            }
        }

        public void RemoveAutomaticEntries(IEnumerable<EmailAddress> addresses)
        {
            // The addresses go into a hash set so that the predicate checks each cached entry in
            // constant time. Entries that were not created automatically are kept even if their
            // address is listed.
            HashSet<EmailAddress> entries = addresses.ToHashSet();

            Remove(
                e => entries.Contains(e.InternalAddress) && e.IsAutomaticEntry,
                true);
        }

        private void DatabaseOnDatabaseConnectionRestored(object sender, EventArgs eventArgs)
        {
            // The handler is detached before the retry. If Initialize fails again, it attaches
            // itself once more, so only one subscription exists at any time.
            _DatabaseMonitor.ConnectionRestored -= DatabaseOnDatabaseConnectionRestored;
            Initialize();
        }

        /// <summary>
        /// Builds complete new maps outside the lock and then swaps all three references in at
        /// once. Readers see either the old set or the new one, never a mix.
        /// </summary>
        private void UpdateCache()
        {
            var reverseCache = new Dictionary<EmailAddress, EmailAddress>();
            var cache = new Dictionary<string, Dictionary<EmailAddress, AddressRewritingEntry>>();
            var deMailCache = new Dictionary<EmailAddress, AddressRewritingEntry>();

            using (AddressRewritingDbContext database = CreateDbContext())
            {
                // Pattern rules and De-Mail rules are read in two separate queries. Rows of any
                // other restriction type are not loaded.
                IQueryable<AddressMapping> results = database.AddressMappings
                    .Where(
                        entry =>
                            entry.RecipientRestrictionType == RecipientRestrictionType.ForDomain ||
                            entry.RecipientRestrictionType == RecipientRestrictionType.ForEveryone);

                // Rows are grouped by recipient pattern, with "*" standing for ForEveryone. Each
                // group becomes one inner bucket. Example: two ForEveryone rows and one row for
                // "*@x.org" give the keys "*" and "*@x.org".
                foreach (IGrouping<string, AddressMapping> entriesByRecipientPattern in results.Select(
                        entry => new
                        {
                            entry,
                            pivot = entry.RecipientRestrictionType == RecipientRestrictionType.ForEveryone ? "*" : entry.CustomRecipientRestrictionPattern
                        })
                    .GroupBy(item => item.pivot, item => item.entry)
                    .Select(grouping => grouping))
                {
                    // The reverse map is shared by all buckets and by the De-Mail store. That is
                    // why a clash of external addresses is detected across restriction types.
                    var lowerBucket = new Dictionary<EmailAddress, AddressRewritingEntry>();

                    foreach (AddressMapping entry in entriesByRecipientPattern)
                    {
                        CacheEntry(entry, reverseCache, lowerBucket);
                    }

                    cache.Add(entriesByRecipientPattern.Key, lowerBucket);
                }

                foreach (AddressMapping entry in database.AddressMappings.Where(
                    entry => entry.RecipientRestrictionType == RecipientRestrictionType.ForDemail))
                {
                    CacheEntry(entry, reverseCache, deMailCache);
                }
            }

            // The write lock is taken only for the reference swap, so the database reads above do
            // not block lookups.
            _Lock.Write(
                () =>
                {
                    _DeMailEntries = deMailCache;
                    _AddressCache = cache;
                    _AddressReverseCache = reverseCache;
                });
        }

        private AddressRewritingDbContext CreateDbContext()
        {
            return _Database.CreateDbContext<AddressRewritingDbContext>();
        }

        /// <summary>
        /// Turns one row into an entry and stores it in the given bucket. If two rows share a
        /// bucket and an internal address, the later row replaces the earlier one. The reverse map
        /// is then updated, or checked for a clash, according to the rule's inbound behaviour.
        /// </summary>
        private static void CacheEntry(AddressMapping mapping, Dictionary<EmailAddress, EmailAddress> reverseCache, Dictionary<EmailAddress, AddressRewritingEntry> cache)
        {
            var externalAddress = EmailAddress.Parse(mapping.Replacement);
            var originalAddress = EmailAddress.Parse(mapping.OriginalAddress);

            EmailAddress alternativeInternalAddress = mapping.AlternativeInternalAddress != null ? EmailAddress.Parse(mapping.AlternativeInternalAddress) : null;

            var entry = new AddressRewritingEntry(
                originalAddress,
                externalAddress,
                mapping.RecipientRestrictionType,
                mapping.CustomRecipientRestrictionPattern,
                mapping.Id,
                mapping.IsAutomaticEntry,
                mapping.InboundMailRewritingBehavior,
                alternativeInternalAddress);

            // The bucket is written before the reverse check. A throw below therefore leaves the
            // entry in a bucket that belongs only to the new maps, which are then discarded
            // because the swap never happens.
            cache[originalAddress] = entry;

            // If an earlier row already claimed this external address, the row must lead back to
            // the same internal target. Example: row 1 maps a@in to ext@out with
            // ReverseRewriteMail; row 2 maps b@in to ext@out with ReverseRewriteMail and throws,
            // because b@in is not a@in.
            if (reverseCache.TryGetValue(externalAddress, out EmailAddress existingInternalAddress))
            {
                switch (entry.InboundMailRewritingBehavior)
                {
                    case InboundMailRewritingBehavior.ReverseRewriteMail:
                        if (existingInternalAddress != originalAddress)
                        {
                            throw new InvalidOperationException(
                                string.Format(CultureInfo.InvariantCulture,
                                    "The external address {0} already maps to the internal address {1}. An additional mapping to {2} cannot be created.",
                                    externalAddress.Address,
                                    existingInternalAddress.Address,
                                    originalAddress.Address)
                            );
                        }

                        break;
                    case InboundMailRewritingBehavior.OnlyRewriteMail:
                        // For OnlyRewriteMail the target compared is the alternative internal
                        // address, not the original sender.
                        if (existingInternalAddress != alternativeInternalAddress)
                        {
                            throw new InvalidOperationException(
                                string.Format(CultureInfo.InvariantCulture,
                                    "The external address {0} already maps to the internal address {1}. An additional mapping to {2} cannot be created.",
                                    externalAddress.Address,
                                    existingInternalAddress.Address,
                                    originalAddress.Address)
                            );
                        }

                        break;
                }
            }
            else
            {
                switch (entry.InboundMailRewritingBehavior)
                {
                    case InboundMailRewritingBehavior.ReverseRewriteMail:
                        reverseCache.Add(externalAddress, originalAddress);
                        break;
                    case InboundMailRewritingBehavior.OnlyRewriteMail:
                        reverseCache.Add(externalAddress, entry.AlternativeInternalAddress);
                        break;
                }
            }
        }

        /// <summary>
        /// Copies every replicated field of an entry. The database id is not among them, so the
        /// receiving side keys its new row on its own id.
        /// </summary>
        protected static AddAddressRewritingEntryReplicationArtifact GetAddReplicationArtefact([NotNull] AddressRewritingEntry entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException(nameof(entry));
            }

            return new AddAddressRewritingEntryReplicationArtifact(
                entry.InternalAddress,
                entry.ExternalAddress,
                entry.RecipientRestrictionType,
                entry.CustomRecipientRestriction,
                entry.IsAutomaticEntry,
                entry.InboundMailRewritingBehavior,
                entry.AlternativeInternalAddress);
        }

        /// <summary>
        /// Builds the artefact that ProcessRemovedReplicationArtefacts matches on, field by field,
        /// on the receiving side.
        /// </summary>
        protected static RemoveAddressRewritingEntryReplicationArtifact GetRemoveReplicationArtefact([NotNull] AddressRewritingEntry entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException(nameof(entry));
            }

            return new RemoveAddressRewritingEntryReplicationArtifact(
                entry.InternalAddress,
                entry.ExternalAddress,
                entry.RecipientRestrictionType,
                entry.CustomRecipientRestriction,
                entry.IsAutomaticEntry,
                entry.InboundMailRewritingBehavior,
                entry.AlternativeInternalAddress);
        }

        public AddressRewritingAddResult TryAdd([NotNull] AddressRewritingEntry entry)
        {
            if (entry == null)
            {
                throw new ArgumentNullException(nameof(entry));
            }

            // Local adds always replicate. The protected overload lets the replication handlers
            // apply a partner's change without sending it back out.
            return TryAdd(entry, true);
        }

        /// <summary>
        /// Checks run in this order, all under the write lock: reverse-map clash, then an existing
        /// rule for the sender in the target bucket, then the database insert, replication, and
        /// finally the in-memory update. If SaveChanges throws, the maps keep their old contents,
        /// apart from a bucket that GetOrAdd may have just created.
        /// </summary>
        protected AddressRewritingAddResult TryAdd(AddressRewritingEntry entry, bool replicateEntry)
        {
            return _Lock.Write(
                () =>
                {
                    // Uses the same clash rule as CacheEntry, but returns
                    // ExternalAddressIsAlreadyRewritten instead of throwing. Behaviours other than
                    // the two rewrite modes skip the check.
                    if (_AddressReverseCache.TryGetValue(entry.ExternalAddress, out EmailAddress existingInternalAddress))
                    {
                        switch (entry.InboundMailRewritingBehavior)
                        {
                            case InboundMailRewritingBehavior.ReverseRewriteMail:
                                if (existingInternalAddress != entry.InternalAddress)
                                {
                                    return AddressRewritingAddResult.ExternalAddressIsAlreadyRewritten;
                                }

                                break;
                            case InboundMailRewritingBehavior.OnlyRewriteMail:
                                if (existingInternalAddress != entry.AlternativeInternalAddress)
                                {
                                    return AddressRewritingAddResult.ExternalAddressIsAlreadyRewritten;
                                }

                                break;
                        }
                    }

                    // The bucket for ForDomain rules is chosen by its custom pattern and is
                    // created if missing. A rule for a new pattern therefore gets a bucket even
                    // when a later check rejects it.
                    Dictionary<EmailAddress, AddressRewritingEntry> bucket = entry.RecipientRestrictionType == RecipientRestrictionType.ForDemail
                        ? _DeMailEntries
                        : _AddressCache.GetOrAdd(entry.RecipientRestrictionType == RecipientRestrictionType.ForEveryone ? "*" : entry.CustomRecipientRestriction,
                            s => new Dictionary<EmailAddress, AddressRewritingEntry>());

                    // If the sender already has a rule here, an identical rule reports Success
                    // without touching the database. Any difference in external address, pattern
                    // or type gives InternalAddressAlreadyRewritten. Example: re-adding a@in to
                    // ext@out under "*" succeeds; adding a@in to other@out under "*" fails.
                    if (bucket.TryGetValue(entry.InternalAddress, out AddressRewritingEntry existingEntry))
                    {
                        return entry.ExternalAddress == existingEntry.ExternalAddress &&
                               entry.CustomRecipientRestriction == existingEntry.CustomRecipientRestriction &&
                               entry.RecipientRestrictionType == existingEntry.RecipientRestrictionType
                            ? AddressRewritingAddResult.Success
                            : AddressRewritingAddResult.InternalAddressAlreadyRewritten;
                    }

                    using (AddressRewritingDbContext database = CreateDbContext())
                    {
                        AddressMapping mapping = database.AddressMappings.Create();

                        mapping.Id = entry.Id;
                        mapping.OriginalAddress = entry.InternalAddress.Address;
                        mapping.CustomRecipientRestrictionPattern = entry.CustomRecipientRestriction;
                        mapping.Replacement = entry.ExternalAddress.Address;
                        mapping.RecipientRestrictionType = entry.RecipientRestrictionType;
                        mapping.IsAutomaticEntry = entry.IsAutomaticEntry;
                        mapping.AlternativeInternalAddress = entry.AlternativeInternalAddress?.Address;
                        mapping.InboundMailRewritingBehavior = entry.InboundMailRewritingBehavior;

                        database.AddressMappings.Add(mapping);

                        database.SaveChanges();

                        // Replication is sent only after SaveChanges returns, so partners never
                        // receive a rule that failed to save here.
                        if (replicateEntry)
                        {
                            _ReplicationService.Replicate(GetAddReplicationArtefact(entry));
                        }
                    }

                    bucket.Add(entry.InternalAddress, entry);

                    // An existing reverse mapping is left as it is. The clash check above has
                    // already confirmed that it points to the same target.
                    if (!_AddressReverseCache.ContainsKey(entry.ExternalAddress))
                    {
                        switch (entry.InboundMailRewritingBehavior)
                        {
                            case InboundMailRewritingBehavior.ReverseRewriteMail:
                                _AddressReverseCache.Add(entry.ExternalAddress, entry.InternalAddress);
                                break;
                            case InboundMailRewritingBehavior.OnlyRewriteMail:
                                _AddressReverseCache.Add(entry.ExternalAddress, entry.AlternativeInternalAddress);
                                break;
                        }
                    }

                    return AddressRewritingAddResult.Success;
                });
        }

        public void Remove(Guid id)
        {
            Remove(e => e.Id == id, true);
        }

        /// <summary>
        /// Finds every entry, in the pattern buckets and in the De-Mail store, that satisfies the
        /// predicate. It removes each one from memory and replicates it if asked, then deletes the
        /// matching rows by id in a single SaveChanges.
        /// </summary>
        protected void Remove(Func<AddressRewritingEntry, bool> predicate,
            bool replicateEntry)
        {
            _Lock.Write(
                () =>
                {
                    // These locals refer to the same dictionaries as the fields, not to copies.
                    // Every removal below changes the live cache.
                    Dictionary<string, Dictionary<EmailAddress, AddressRewritingEntry>> cacheCopy = _AddressCache;
                    Dictionary<EmailAddress, EmailAddress> reverseCacheCopy = _AddressReverseCache;

                    // Each match keeps the bucket it came from, so the removal goes to the right
                    // dictionary. The collection is used twice: in the loop and again to collect
                    // database ids.
                    IReadOnlyCollection<(Dictionary<EmailAddress, AddressRewritingEntry> Bucket, AddressRewritingEntry Entry)> entriesToRemove = cacheCopy
                        .SelectMany(
                            pair => pair.Value,
                            (bucket, e) => (bucket: bucket.Value, e: e.Value))
                        .Concat(_DeMailEntries.Select(
                            p => (bucket: _DeMailEntries, e: p.Value)))
                        .Where(e => predicate(e.e))
                        .MaterializeIfRequired();

                    foreach ((Dictionary<EmailAddress, AddressRewritingEntry> Bucket, AddressRewritingEntry Entry) entry in entriesToRemove)
                    {
                        entry.Bucket.Remove(entry.Entry.InternalAddress);
                        // The reverse mapping is dropped only when no remaining rule still maps
                        // back through the same external address.
                        if (!cacheCopy.Values.SelectMany(b => b.Values).Concat(_DeMailEntries.Values).Any(
                                e => e.ExternalAddress == entry.Entry.ExternalAddress &&
                                     (e.InboundMailRewritingBehavior == InboundMailRewritingBehavior.ReverseRewriteMail ||
                                      e.InboundMailRewritingBehavior == InboundMailRewritingBehavior.OnlyRewriteMail)))
                        {
                            reverseCacheCopy.Remove(entry.Entry.ExternalAddress);
                        }

                        // Each removal is replicated as the loop reaches it, before the database
                        // rows are deleted below.
                        if (replicateEntry)
                        {
                            _ReplicationService.Replicate(GetRemoveReplicationArtefact(entry.Entry));
                        }
                    }

                    using (AddressRewritingDbContext database = CreateDbContext())
                    {
                        // The ids are turned into a Contains filter in the database query. With no
                        // matches, nothing is deleted, but SaveChanges still runs.
                        IEnumerable<Guid> idsToRemove = entriesToRemove.Select(entry => entry.Entry.Id);

                        database.AddressMappings.RemoveRange(
                            database.AddressMappings.Where(e => idsToRemove.Contains(e.Id)));
                        database.SaveChanges();
                    }
                });
        }

        /// <summary>
        /// Returns a CRC-64 of all replicated fields, concatenated as strings in a fixed order.
        /// Changing that order changes every hash. A null entry hashes to 0.
        /// </summary>
        protected static long GetReplicationHash([CanBeNull] AddressRewritingEntry entry)
        {
            if (entry != null)
            {
                return Crc64.Compute(
                    entry.InternalAddress + entry.CustomRecipientRestriction + entry.AlternativeInternalAddress +
                    entry.ExternalAddress + entry.InboundMailRewritingBehavior + entry.IsAutomaticEntry +
                    entry.RecipientRestrictionType);
            }

            return 0L;
        }

        /// <summary>
        /// Lets derived classes log a failed synchronisation as a warning, with the exception and
        /// its message, on this service's trace.
        /// </summary>
        protected void TraceSynchronizationWarning(Exception ex)
        {
            _Trace.ExceptionAsWarning(
                8222,
                ex,
                "An attempt to synchronize the address rewriting configuration failed. Another attempt will be made in 1 hour. {0}",
                ex.Message);
        }
    }
}
