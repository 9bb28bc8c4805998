/*
 * Keeps the X509 certificates and PGP keys of one store in memory and saves them as rows of a
 * database table, replicating changes on request. Initialize loads this store's rows. A failed
 * load is retried every 30 seconds and when the database monitor reports a restored connection.
 * Until a load succeeds, adds throw and full replication sends nothing. Each write runs through
 * ModifyCertificates under one lock with a fresh context: it saves rows first, then swaps in new
 * in-memory lists, which readers use without locking. Private keys are stored protected by the
 * secure data service and are re-encrypted when its key changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

using InfiniTec;
using InfiniTec.Collection.Generic;
using InfiniTec.Diagnostics;
using InfiniTec.Security.Cryptography;
using InfiniTec.Threading;

using JetBrains.Annotations;

using Brarebex.Common.Disposing;
using Brarebex.Net;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Net;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Security.X509Certificates;
using Brarebex.EvdaDor.Text;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// Within this class the cached lists are never changed in place but replaced after each save,
	/// so a reader that already holds a list keeps a stable snapshot.
	/// </summary>
	[UsedImplicitly]
	internal class DatabaseCertificateStore : CertificateStore, ICertificateStore
	{
		private readonly IDatabaseService _Database;
		private readonly IIssueService _IssueService;
		private readonly IReplicationService _ReplicationService;
		private readonly ISecureDataService _SecureDataService;
		/// <summary>
		/// Resolved only on first use, in LoadCertificatesFromDatabase, not at construction.
		/// </summary>
		private readonly Lazy<IDatabaseMonitor> _DatabaseMonitor;

		/// <summary>
		/// Set by Initialize. Used to look up the same thumbprint in other stores before adding.
		/// </summary>
		private ICertificateService _CertificateService;
		/// <summary>
		/// True only after a database load finished without a password error. IsInitialized, by
		/// contrast, is set by Initialize even when the load was deferred or failed.
		/// </summary>
		private bool _IsStoreInitialized;
		/// <summary>
		/// Null until Initialize, so every method that traces needs Initialize to have run first.
		/// </summary>
		private Trace _Trace;
		/// <summary>
		/// Null until the first "database not available" message. After that it times the gap, so
		/// the message repeats at most once per MinimalWarningEmitInterval.
		/// </summary>
		private System.Diagnostics.Stopwatch _LastLoadingInfoEmitAge;

		/// <summary>
		/// Held by ModifyCertificates for every database write, so loads, adds, removes, updates
		/// and re-encryption run one at a time.
		/// </summary>
		private readonly object _KeysLock = new object();

		/// <summary>
		/// Replaced as a whole by loads, adds and removes. A reader that grabs the reference sees a
		/// list that no writer in this class changes afterwards.
		/// </summary>
		protected List<IX509CertificateInfo> Certificates { get; private set; } = new List<IX509CertificateInfo>();
		/// <summary>
		/// Follows the same replace-don't-mutate rule as Certificates, keyed by KeyInfo.Footprint.
		/// </summary>
		private List<PgpKey> _PgpKeys = new List<PgpKey>();

		/// <summary>
		/// Only stores the services. StoreId, the trace and the certificate service come from
		/// Initialize, which must run before any other member is used.
		/// </summary>
		public DatabaseCertificateStore([NotNull] IDatabaseService database,
										[NotNull] IReplicationService replicationService,
										[NotNull] IIssueService issueService,
										[NotNull] ISecureDataService secureDataService,
										[NotNull] Lazy<IDatabaseMonitor> databaseMonitor)
		{
			_Database = database ?? throw new ArgumentNullException(nameof(database));
			_ReplicationService = replicationService ?? throw new ArgumentNullException(nameof(replicationService));
			_IssueService = issueService ?? throw new ArgumentNullException(nameof(issueService));
			_SecureDataService = secureDataService ?? throw new ArgumentNullException(nameof(secureDataService));
			_DatabaseMonitor = databaseMonitor ?? throw new ArgumentNullException(nameof(databaseMonitor));
		}

		#region Public Properties

		public CertificateStoreLocation CertificateStoreLocation => CertificateStoreLocation.Database;

		public CertificateStoreId StoreId { get; private set; }

		/// <summary>
		/// Becomes true at the end of Initialize whatever the load outcome. Whether data is
		/// actually loaded is tracked separately in _IsStoreInitialized.
		/// </summary>
		public bool IsInitialized { get; private set; }

		public bool AreAutomaticRootCertificateUpdatesAllowed => true;

		#endregion

		#region Query methods

		/// <summary>
		/// Lazy projection over the list that is current at call time. A later add or remove swaps
		/// in a new list and does not change this sequence.
		/// </summary>
		public IEnumerable<X509Certificate2> GetAllCertificates()
		{
			return Certificates.Select(e => e.Certificate);
		}

		public IEnumerable<IPgpKey> GetAllPgpKeys()
		{
			// Copies into a new list, so the caller gets a fixed collection.
			return _PgpKeys.ToList();
		}

		public IEnumerable<CertificateData> GetCertificates(CertificateFilter filter)
		{
			using (TraceOperation operation = _Trace.StartOperation("Enumerating certificates"))
			{
				// Dispatches on the runtime type of the filter. Any type other than the two
				// handled here throws NotSupportedException.
				if (filter is X509CertificateFilter certificateFilter)
				{
					// The list is read once into a local, so the traced count and the filtered
					// entries come from the same list even if a write swaps Certificates
					// meanwhile.
					List<IX509CertificateInfo> entries = Certificates;
					_Trace.Verbose("{0} certificates are in memory.", entries.Count);

					IReadOnlyCollection<X509CertificateData> foundCertificates = FilterCertificates(certificateFilter, entries, _Trace)
						.Select(certificate => new X509CertificateData(certificate, CertificateStoreLocation.Database, StoreId))
						.MaterializeIfRequired();
					_Trace.Verbose("Returning {0} certificates.", foundCertificates.Count);
					return foundCertificates;
				}
				if (filter is PgpKeyFilter pgpFilter)
				{
					// Unlike the X509 branch, this result is returned unevaluated, so the key
					// filters run when the caller enumerates it.
					return FilterPgpKeys(filter, pgpFilter)
						.Select(certificate => new PgpKeyData(certificate, CertificateStoreLocation.Database, StoreId));
				}
				throw new NotSupportedException("The filter type " + filter.GetType().FullName + " is not supported");
			}
		}

		/// <summary>
		/// Narrows _PgpKeys step by step: first name and thumbprint, then key id, then the validity
		/// window. Each step is a deferred Where over the same source.
		/// </summary>
		private IEnumerable<IPgpKey> FilterPgpKeys(CertificateFilter filter, PgpKeyFilter pgpFilter)
		{
			IEnumerable<PgpKey> result = _PgpKeys;

			// When both name and thumbprint are set, a key matches if either one matches. Here
			// only the primary identity is tested for the name, not the additional identities.
			if (pgpFilter.Name.IsNotNullOrEmpty() && pgpFilter.Thumbprint.IsNotNullOrEmpty())
			{
				result = result.Where(key => key.KeyInfo.Identity.ToString().MatchesWildcardPattern(pgpFilter.Name)
											 || key.KeyInfo.Footprint.MatchesWildcardPattern(pgpFilter.Thumbprint)
											 || key.KeyInfo.PgpKeySummaries.Any(s => s.KeyId == pgpFilter.Thumbprint));
			}
			else if (pgpFilter.Name.IsNotNullOrEmpty())
			{
				// A name on its own also matches when any additional identity's mail address fits
				// the wildcard pattern.
				result = result.Where(key => key.KeyInfo.Identity.ToString().MatchesWildcardPattern(pgpFilter.Name)
											 || key.KeyInfo.AdditionalIdentities.Any(e => e.MailAddress.Address.MatchesWildcardPattern(pgpFilter.Name)));
			}
			else if (pgpFilter.Thumbprint.IsNotNullOrEmpty())
			{
				// A thumbprint matches the footprint by wildcard pattern, or any sub-key id by
				// exact equality.
				result = result.Where(key => key.KeyInfo.Footprint.MatchesWildcardPattern(pgpFilter.Thumbprint)
											 || key.KeyInfo.PgpKeySummaries.Any(s => s.KeyId == pgpFilter.Thumbprint));
			}

			// The key id condition is added with AND on top of the name and thumbprint result and
			// tested by wildcard against every sub-key id.
			if (pgpFilter.KeyId.IsNotNullOrEmpty())
			{
				result = result.Where(key => key.KeyInfo.PgpKeySummaries.Any(k => k.KeyId.MatchesWildcardPattern(pgpFilter.KeyId)));
			}

			if (filter.Validity != KeyValidity.All)
			{
				// The time is read once, so every comparison in the chosen window uses the same
				// instant.
				DateTime now = Time.Now();

				switch (filter.Validity)
				{
					case KeyValidity.Expired:
						// A missing ValidTo counts as DateTime.MaxValue, so a key without an
						// expiry never counts as expired.
						result = result.Where(c => c.KeyInfo.ValidTo.GetValueOrDefault(DateTime.MaxValue) < now);
						break;
					case KeyValidity.ExpiringNextMonth:
						// Inclusive at both ends, from now through now.AddMonths(1). A key without
						// ValidTo maps to MaxValue and never falls in this window.
						result = result.Where(c => c.KeyInfo.ValidTo.GetValueOrDefault(DateTime.MaxValue) >= now && c.KeyInfo.ValidTo.GetValueOrDefault(DateTime.MaxValue) <= now.AddMonths(1));
						break;
					case KeyValidity.ExpiringNextWeek:
						// Same inclusive window as above, ending at now plus seven days.
						result = result.Where(c => c.KeyInfo.ValidTo.GetValueOrDefault(DateTime.MaxValue) >= now && c.KeyInfo.ValidTo.GetValueOrDefault(DateTime.MaxValue) <= now.AddDays(7));
						break;
					case KeyValidity.NotYetActive:
						result = result.Where(c => c.KeyInfo.ValidFrom > now);
						break;
					case KeyValidity.Valid:
						// Both bounds are strict, and NotYetActive also needs ValidFrom strictly
						// after now, so a key whose ValidFrom equals now falls in neither
						// category.
						result = result.Where(c => c.KeyInfo.ValidFrom < now && c.KeyInfo.ValidTo.GetValueOrDefault(DateTime.MaxValue) > now);
						break;
				}
			}

			return result;
		}

		#endregion

		#region Add methods

		/// <summary>
		/// Drops repeated thumbprints within the input and thumbprints already cached, ignoring
		/// case. HandleExistingCertificates then resolves conflicts with other stores before any
		/// row is written. For example, inputs A, a and B, with B already cached, leave only A.
		/// </summary>
		public virtual IEnumerable<X509Certificate2> Add(IEnumerable<X509Certificate2> certificates, bool replicateCertificate)
		{
			return ModifyCertificates(context =>
			{
				IReadOnlyCollection<X509Certificate2> filteredEntries = HandleExistingCertificates(certificates
					.Distinct(c => c.Thumbprint, StringComparer.OrdinalIgnoreCase)
					.Where(certificate => Certificates.Any(x => string.Equals(x.Thumbprint, certificate.Thumbprint, StringComparison.OrdinalIgnoreCase)) == false))
					.MaterializeIfRequired();
				// Returning early skips SaveChanges, replication and the cache swap.
				if (filteredEntries.Any() == false)
				{
					_Trace.Verbose("Nothing to add in store {0}. Aborting.", StoreId);
					return filteredEntries;
				}

				_Trace.Verbose("Adding {0} certificates.", filteredEntries.Count);

				// The rows are built once, so the same instances are added to the context and read
				// back below.
				IReadOnlyList<Certificate> newCertificates = filteredEntries.Select(cert => new Certificate
				{
					StoreId = StoreId,
					Thumbprint = cert.Thumbprint,
					SerializedCertificate = SerializeCertificate(cert),
					HasPrivateKey = cert.HasPrivateKey,
					KeyType = KeyType.X509
				}).Execute();

				context.Certificates.AddRange(newCertificates);

				object contextLock = new object();
				_Trace.Verbose("Reloading the certificates");
				// Each new row is decoded again from the bytes just serialized, so the cache holds
				// what a later load would produce, not the caller's instances. HasPrivateKey is
				// always set here, so no entity field is rewritten.
				X509Certificate2[] additionalCertificates = newCertificates.Select(entry => DeserializeCertificate(entry, contextLock)).ToArray();
				_Trace.Verbose("Adding {0} certificates to the internal cache.", additionalCertificates.Length);

				// Saving before the cache swap means a failed save throws out of the lambda and
				// leaves the cache unchanged.
				context.SaveChanges();

				if (replicateCertificate)
				{
					// Replication sends the caller's certificates that passed the filters, not the
					// decoded copies.
					_ReplicationService.Replicate(filteredEntries.Select(c => new SetCertificateReplicationArtifact(c, StoreId, CertificateStoreLocation.Database, default(bool?))));
				}

				// Builds a new list instead of adding to Certificates, so readers holding the old
				// list are unaffected.
				List<IX509CertificateInfo> x509CertificateInfos = new List<IX509CertificateInfo>(Certificates);
				x509CertificateInfos.AddRange(additionalCertificates.Select(certificate1 => (IX509CertificateInfo) new X509CertificateInfo(certificate1)));
				Certificates = x509CertificateInfos;

				return additionalCertificates;
			});
		}

		/// <summary>
		/// Follows the same flow as the X509 Add, keyed by footprint. Each key is cast to PgpKey
		/// for serialization and for the cache, so another IPgpKey type throws
		/// InvalidCastException. The caller's instances are cached directly, without being decoded
		/// again.
		/// </summary>
		public IEnumerable<IPgpKey> Add(IEnumerable<IPgpKey> keys, bool replicateCertificate)
		{
			return ModifyCertificates(context =>
			{
				IReadOnlyCollection<IPgpKey> filteredEntries = HandleExistingPgpKeys(keys
					.Distinct(c => c.KeyInfo.Footprint)
					.Where(pgpKey => _PgpKeys.Any(x => string.Equals(x.KeyInfo.Footprint, pgpKey.KeyInfo.Footprint, StringComparison.OrdinalIgnoreCase)) == false))
					.MaterializeIfRequired();
				if (!filteredEntries.Any())
				{
					return filteredEntries;
				}

				IReadOnlyList<Certificate> newKeys = filteredEntries.Select(key => new Certificate
				{
					StoreId = StoreId,
					Thumbprint = key.KeyInfo.Footprint,
					SerializedCertificate = ((PgpKey) key).SerializeToDatabase(_SecureDataService),
					HasPrivateKey = key.KeyInfo.HasPrivateKey,
					KeyType = KeyType.Pgp
				}).Execute();

				context.Certificates.AddRange(newKeys);

				context.SaveChanges();

				if (replicateCertificate)
				{
					_ReplicationService.Replicate(filteredEntries.Select(c => new SetPgpKeyReplicationArtifact(c, StoreId)));
				}

				List<PgpKey> pgpKeys = new List<PgpKey>(_PgpKeys);
				pgpKeys.AddRange(filteredEntries.Cast<PgpKey>());
				_PgpKeys = pgpKeys;

				return filteredEntries;
			});
		}

		#endregion

		#region Remove methods

		/// <summary>
		/// Removes X509 certificates and PGP keys by thumbprint or footprint in one call. It
		/// returns only the identifiers found in the in-memory cache. Database rows of this store
		/// with a matching thumbprint are deleted whether or not they were cached.
		/// </summary>
		public virtual IEnumerable<string> Remove([NotNull] IEnumerable<string> certificateThumbprints, bool replicateEntries)
		{
			// A null argument throws ArgumentNullException before any lock is taken or anything is
			// traced.
			certificateThumbprints = certificateThumbprints?.MaterializeIfRequired() ?? throw new ArgumentNullException(nameof(certificateThumbprints));

			// The stack trace is logged with every removal to show which caller requested it.
			_Trace.Verbose("Removing certificate with thumbprints {0} from store.\r\n\r\nStacktrace: {1}", certificateThumbprints.Join(", "), Environment.StackTrace);

			return ModifyCertificates(context =>
			{
				// Repeats that differ only in case collapse to one entry, so each cached entry is
				// looked up once.
				certificateThumbprints = certificateThumbprints
					.Distinct(StringComparer.OrdinalIgnoreCase)
					.MaterializeIfRequired();
				// Each thumbprint is matched against the cache ignoring case. Unknown thumbprints
				// drop out.
				IReadOnlyCollection<IX509CertificateInfo> removedCertificates = certificateThumbprints
					.Select(thumbprint => new
					{
						thumbprint,
						cert = Certificates.FirstOrDefault(c => thumbprint.Equals(c.Thumbprint, StringComparison.OrdinalIgnoreCase))
					})
					.Where(a => a.cert != null)
					.Select(a => a.cert)
					.MaterializeIfRequired();

				IReadOnlyCollection<PgpKey> removedPgpKeys = certificateThumbprints
					.Select(thumbprint => new
					{
						thumbprint,
						cert = _PgpKeys.FirstOrDefault(key => key.KeyInfo.Footprint.Equals(thumbprint, StringComparison.OrdinalIgnoreCase))
					})
					.Where(a => a.cert != null)
					.Select(a => a.cert)
					.MaterializeIfRequired();

				// The row query is limited to this store's id, so rows with the same thumbprint in
				// other stores stay.
				IQueryable<Certificate> dbEntries = context.Certificates.Where(cert => cert.StoreId == StoreId && certificateThumbprints.Contains(cert.Thumbprint));
				context.Certificates.RemoveRange(dbEntries);

				context.SaveChanges();

				// The cache is updated only after SaveChanges succeeded, and Except builds new
				// lists instead of mutating the old ones.
				Certificates = Certificates.Except(removedCertificates).ToList();
				_PgpKeys = _PgpKeys.Except(removedPgpKeys).ToList();

				if (replicateEntries)
				{
					// Both kinds go out as RemoveCertificateReplicationArtifact, with PGP keys
					// using their footprint as the thumbprint.
					_ReplicationService.Replicate(removedCertificates.Select(c => new RemoveCertificateReplicationArtifact(c.Thumbprint, StoreId))
						.Concat(removedPgpKeys.Select(k => new RemoveCertificateReplicationArtifact(k.KeyInfo.Footprint, StoreId))));
				}

				return removedCertificates.Select(c => c.Thumbprint)
					.Concat(removedPgpKeys.Select(c => c.KeyInfo.Footprint));
			});
		}

		#endregion

		#region Others

		public void GrantPrivateKeyAccessToPrincipal(string thumbprint, System.Security.Principal.IdentityReference principal)
		{
			//No grants needed
		}

		/// <summary>
		/// Sends a full snapshot to action in two calls, X509 first and then PGP. Before the first
		/// successful load it returns without calling action at all.
		/// </summary>
		public void ReplicateAllEntries(Action<IEnumerable<ReplicationArtifact>> action)
		{
			if (!_IsStoreInitialized)
			{
				return;
			}

			// A certificate that cannot be converted yields null instead of an exception, so the
			// rest are still enumerated.
			action(Certificates.Select(CreateReplicationEntry).NotNull());
			action(_PgpKeys.Select(pgpKey => new SetPgpKeyReplicationArtifact(pgpKey, StoreId)));
		}

		/// <summary>
		/// Trace and certificate service must not be null. StoreId is assigned before the load,
		/// because loading filters rows by it.
		/// </summary>
		public void Initialize(CertificateStoreId storeId, Trace trace, ICertificateService certificateService)
		{
			_Trace = trace ?? throw new ArgumentNullException(nameof(trace));
			StoreId = storeId;
			_CertificateService = certificateService ?? throw new ArgumentNullException(nameof(certificateService));

			if (StoreId == CertificateStoreId.Gateway)
			{
				// Only the Gateway store subscribes, so only its private-key rows are re-encrypted
				// by the handler.
				_SecureDataService.ServiceEncryptionKeyChanged += SecureDataServiceOnServiceEncryptionKeyChanged;
			}

			using (TraceOperation operation = _Trace.StartOperation("Initializing database store {0}", StoreId))
			{
				// Loading may be deferred. IsInitialized is still set below, while adds stay
				// blocked until the deferred load succeeds.
				LoadCertificatesFromDatabase();
			}

			IsInitialized = true;
		}

		public IEnumerable<X509Certificate2> GetCertificatesByThumbprints(IEnumerable<string> thumbprints)
		{
			// The set ignores case, so the caller's thumbprint casing does not matter. The result
			// is evaluated lazily over the current list.
			HashSet<string> hashSetThumbprints = thumbprints.ToHashSet(StringComparer.OrdinalIgnoreCase);

			return Certificates.Where(c => hashSetThumbprints.Contains(c.Thumbprint))
				.Select(c => c.Certificate);
		}

		public IEnumerable<IPgpKey> GetPgpKeysByFootprints(IEnumerable<string> thumbprints)
		{
			HashSet<string> hashSetFootprints = thumbprints.ToHashSet(StringComparer.OrdinalIgnoreCase);

			// Footprints are matched ignoring case, lazily over the list current at call time.
			return _PgpKeys.Where(c => hashSetFootprints.Contains(c.KeyInfo.Footprint));
		}

		/// <summary>
		/// Replaces the additional identities of a cached key and writes the reserialized key to
		/// its row. The lookup uses case-sensitive ==, unlike the case-insensitive matching
		/// elsewhere. Without a match it returns null and changes nothing. The cached PgpKey is
		/// changed in place, so holders of it see the new identities at once.
		/// </summary>
		public IPgpKey UpdatePgpKey(string thumbprint, IEnumerable<EmailAddressWithDisplayName> associatedMailAddresses)
		{
			return ModifyCertificates(context =>
			{
				PgpKey pgpKey = _PgpKeys.FirstOrDefault(k => k.KeyInfo.Footprint == thumbprint);
				if (pgpKey == null)
				{
					return null;
				}
				pgpKey.ReplaceAdditionalIdentities(associatedMailAddresses);
				context.Certificates.Where(c => c.StoreId == StoreId && c.Thumbprint == thumbprint && c.KeyType == KeyType.Pgp)
					.ToList()
					.DefaultIfEmpty(new Certificate { KeyType = KeyType.Pgp, Thumbprint = thumbprint, HasPrivateKey = pgpKey.KeyInfo.HasPrivateKey, StoreId = StoreId })
					.First().SerializedCertificate = pgpKey.SerializeToDatabase(_SecureDataService);

				context.SaveChanges();
				// Only a process in the Configuration role replicates the update. Elsewhere the
				// change stays local.
				if (ServiceManagement.CurrentRole == EvdaDorRoles.Configuration)
				{
					_ReplicationService.Replicate(new UpdatePgpKeyReplicationArtifact(pgpKey, StoreId));
				}

				return pgpKey;
			});
		}

		/// <summary>
		/// Needs a loaded cache, otherwise it throws NotInitializedException. For the
		/// CertificateImport store it deletes database copies with the same thumbprints from
		/// QuarantineImport and keeps every input. For any other store it checks each certificate
		/// against the counterpart store and the quarantine, as decided below.
		/// </summary>
		private IEnumerable<X509Certificate2> HandleExistingCertificates(IEnumerable<X509Certificate2> certificatesToAdd)
		{
			if (_IsStoreInitialized == false)
			{
				throw new NotInitializedException($"Certificate cache for '{StoreId}' is not yet initialized.");
			}

			certificatesToAdd = certificatesToAdd.MaterializeIfRequired();

			if (StoreId == CertificateStoreId.CertificateImport)
			{
				IEnumerable<string> dupes = certificatesToAdd
					.Select(certificate => new { certificate, thumbprint = certificate.Thumbprint })
					.Where(a => _CertificateService.FindX509CertificateByThumbprint(a.thumbprint, CertificateStoreId.QuarantineImport, null, CertificateStoreLocations.Database) != null)
					.Select(a => a.thumbprint);

				_CertificateService.RemoveCertificates(dupes, CertificateStoreLocations.Database);

				return certificatesToAdd;
			}

			// Check if a certificate is already in the other store (Quarantine to Gateway and vice versa).
			// If a private key is contained we want to continue to further validation, otherwise we want to ignore the new entry.
			IReadOnlyList<(X509Certificate2 ExistingEntry, X509Certificate2 QuarantinedEntry, X509Certificate2 Certificate)> existingEntries =
						(from entry in certificatesToAdd
						 let cert = _CertificateService.FindX509CertificateByThumbprint(entry.Thumbprint,
											StoreId == CertificateStoreId.Gateway ? CertificateStoreId.Quarantine : CertificateStoreId.Gateway,
											default(string), CertificateStoreLocations.Database)
						 select (otherCert: cert, entry)
						into a
						 select (a.otherCert, _CertificateService.GetQuarantinedCertificate(a.entry.Thumbprint), a.entry))
						.Execute();

			// Holds thumbprints of stored copies that an incoming certificate replaces. They are
			// removed from the database after the loop.
			var certificatesToDelete = new List<string>();
			// Holds thumbprints of incoming certificates that are dropped from the result.
			var certificatesToExcludeFromResult = new HashSet<string>();

			// The counterpart is Quarantine for Gateway and Gateway for any other store. If only
			// the incoming certificate has a private key, the stored copy is deleted and the new
			// one kept. In the other cases where a counterpart exists, the new one is dropped. For
			// example, a Gateway certificate with a key, held keyless in Quarantine, replaces the
			// Quarantine copy. Without a counterpart, a quarantined copy is deleted and the new
			// one kept.
			foreach (var existingEntry in existingEntries)
			{
				if (existingEntry.ExistingEntry != null)
				{
					if (existingEntry.Certificate.HasPrivateKey == existingEntry.ExistingEntry.HasPrivateKey)
					{
						// Already stored in the other store, and either both store a private key, or none of the certificates store a private key.
						// We assume we're already trusting this certificate, so we can ignore this one.
						certificatesToExcludeFromResult.Add(existingEntry.Certificate.Thumbprint);
					}
					else if (existingEntry.Certificate.HasPrivateKey)
					{
						certificatesToDelete.Add(existingEntry.ExistingEntry.Thumbprint);
					}
					else
					{
						certificatesToExcludeFromResult.Add(existingEntry.Certificate.Thumbprint);
					}
				}
				else if (existingEntry.QuarantinedEntry != null)
				{
					certificatesToDelete.Add(existingEntry.QuarantinedEntry.Thumbprint);
				}
			}

			// The service is called only when something needs deleting.
			if (certificatesToDelete.Any())
				_CertificateService.RemoveCertificates(certificatesToDelete, CertificateStoreLocations.Database);

			var localCertificates = Certificates.Select(e => e.Thumbprint).ToHashSet(StringComparer.OrdinalIgnoreCase);
			return certificatesToAdd
				.Where(c => !certificatesToExcludeFromResult.Contains(c.Thumbprint) && !localCertificates.Contains(c.Thumbprint)) // Take certificates the caller wants to add, except the ones which are already in the other store or in this store.
				;
		}

		/// <summary>
		/// Applies the same rules as HandleExistingCertificates to PGP keys by footprint. The
		/// counterpart lookup goes through FindPgpKeyByFootPrint and the quarantine lookup through
		/// GetQuarantinedPgpKey.
		/// </summary>
		private IEnumerable<IPgpKey> HandleExistingPgpKeys(IEnumerable<IPgpKey> keysToAdd)
		{
			if (_IsStoreInitialized == false)
			{
				throw new NotInitializedException($"PGP key cache for '{StoreId}' is not yet initialized.");
			}

			keysToAdd = keysToAdd.MaterializeIfRequired();

			if (StoreId == CertificateStoreId.CertificateImport)
			{
				IEnumerable<string> dupes = keysToAdd
					.Select(certificate => new { certificate, thumbprint = certificate.KeyInfo.Footprint })
					.Where(a => _CertificateService.FindX509CertificateByThumbprint(a.thumbprint, CertificateStoreId.QuarantineImport, null, CertificateStoreLocations.Database) != null)
					.Select(a => a.thumbprint);

				_CertificateService.RemoveCertificates(dupes, CertificateStoreLocations.Database);

				return keysToAdd;
			}

			// Check if a certificate is already in the other store (Quarantine to Gateway and vice versa).
			// If a private key is contained we want to continue to further validation, otherwise we want to ignore the new entry.
			IReadOnlyList<(IPgpKey ExistingEntry, IPgpKey QuarantinedEntry, IPgpKey Key)> existingEntries =
						(from entry in keysToAdd
						 let cert = _CertificateService.FindPgpKeyByFootPrint(entry.KeyInfo.Footprint,
											StoreId == CertificateStoreId.Gateway ? CertificateStoreId.Quarantine : CertificateStoreId.Gateway)
						 select (otherCert: cert, entry)
						into a
						 select (a.otherCert, _CertificateService.GetQuarantinedPgpKey(a.entry.KeyInfo.Footprint), a.entry))
						.Execute();

			var certificatesToDelete = new List<string>();
			var certificatesToExcludeFromResult = new HashSet<string>();

			// Uses the same decision table as for certificates, comparing KeyInfo.HasPrivateKey.
			foreach (var existingEntry in existingEntries)
			{
				if (existingEntry.ExistingEntry != null)
				{
					if (existingEntry.Key.KeyInfo.HasPrivateKey == existingEntry.ExistingEntry.KeyInfo.HasPrivateKey)
					{
						// Already stored in the other store, and either both store a private key, or none of the certificates store a private key.
						// We assume we're already trusting this certificate, so we can ignore this one.
						certificatesToExcludeFromResult.Add(existingEntry.Key.KeyInfo.Footprint);
					}
					else if (existingEntry.Key.KeyInfo.HasPrivateKey)
					{
						certificatesToDelete.Add(existingEntry.ExistingEntry.KeyInfo.Footprint);
					}
					else
					{
						certificatesToExcludeFromResult.Add(existingEntry.Key.KeyInfo.Footprint);
					}
				}
				else if (existingEntry.QuarantinedEntry != null)
				{
					certificatesToDelete.Add(existingEntry.QuarantinedEntry.KeyInfo.Footprint);
				}
			}

			if (certificatesToDelete.Any())
				_CertificateService.RemoveCertificates(certificatesToDelete, CertificateStoreLocations.Database);

			var localKeys = _PgpKeys.Select(e => e.KeyInfo.Footprint).ToHashSet(StringComparer.OrdinalIgnoreCase);
			return keysToAdd
				.Where(c => !certificatesToExcludeFromResult.Contains(c.KeyInfo.Footprint) && !localKeys.Contains(c.KeyInfo.Footprint)) // Take keys the caller wants to add, except the ones which are already in the other store or in this store.
				;
		}

		/// <summary>
		/// Builds the artifact inside a try, so a certificate that throws is logged as warning 5001
		/// with its subject and thumbprint and becomes null.
		/// </summary>
		private SetCertificateReplicationArtifact CreateReplicationEntry(IX509CertificateInfo certificate)
		{
			try
			{
				return new SetCertificateReplicationArtifact(certificate.Certificate, StoreId, CertificateStoreLocation.Database, default(bool?));

			}
			catch (Exception ex)
			{
				_Trace.ExceptionAsWarning(5001, ex, "The certificate with the subject {0} (Thumbprint {1}) cannot be replicated. Reason: {2}", certificate.Subject, certificate.Thumbprint, ex.Message);
				return null;
			}
		}

		/// <summary>
		/// If Initialize has not finished, it first tries a load under the new key. Then it
		/// rewrites each private-key row of this store that has a cached counterpart, serializing
		/// the in-memory certificate or key again so it is protected by the new key. Rows without a
		/// cached match keep their old bytes.
		/// </summary>
		private void SecureDataServiceOnServiceEncryptionKeyChanged(object sender, EventArgs eventArgs)
		{
			using (TraceOperation operation = _Trace.StartOperation("The encryption key has changed. Re-encrypting certificates in the store."))
			{
				if (IsInitialized == false)
				{
					_Trace.Verbose("The private key store has not yet been initialized. Trying to load certificates using the new password.");
					// A load that hits a password error returns without throwing and leaves the
					// cache empty, so the pairing below then finds nothing.
					ModifyCertificates(LoadCertificatesFromDatabase);
				}

				ModifyCertificates(context =>
				{
					//X509 Certificates
					_Trace.Verbose("Updating X509 certificates.");
					IReadOnlyList<Certificate> certificates = context.Certificates.Where(entry => entry.StoreId == StoreId && entry.KeyType == KeyType.X509 && entry.HasPrivateKey == true)
						.Execute();
					_Trace.Verbose("Found {0} certificates to re-encrypt.", certificates.Count);

					// Only rows with a cached certificate can be rewritten, because the private
					// key comes from memory, not from the old stored bytes.
					var pairings = certificates.Join(Certificates, entry => entry.Thumbprint, cert => cert.Thumbprint, (entry, cert) => (cert, entry))
						.Execute();

					_Trace.Verbose("{0} certificates need re-encryption.", pairings.Count);
					foreach ((var cert, var entry) in pairings)
					{
						entry.SerializedCertificate = SerializeCertificate(cert.Certificate);
					}

					//PGP Keys
					_Trace.Verbose("Deserializing PGP keys in the database.");
					IReadOnlyList<Certificate> pgpKeys = context.Certificates.Where(entry => entry.StoreId == StoreId && entry.KeyType == KeyType.Pgp && entry.HasPrivateKey == true)
						.Execute();
					_Trace.Verbose("Found {0} PGP keys to re-encrypt.", pgpKeys.Count);

					// PGP rows pair with cached keys by footprint in the same way, because the key
					// material again comes from memory.
					IReadOnlyList<(PgpKey pgpKey, Certificate entry)> pgpKeyPairings = pgpKeys.Join(_PgpKeys, entry => entry.Thumbprint, pgpKey => pgpKey.KeyInfo.Footprint, (entry, pgpKey) => (pgpKey, entry))
						.Execute();
					_Trace.Verbose("{0} certificates need re-encryption.", pgpKeyPairings.Count);

					foreach ((var pgpKey, var entry) in pgpKeyPairings)
					{
						entry.SerializedCertificate = pgpKey.SerializeToDatabase(_SecureDataService);
					}

					_Trace.Verbose("Update complete. Submitting changes to database.");
					context.SaveChanges();
					_Trace.Verbose("Updates committed to database.");
				});

				// If the cache is still not loaded, the normal load path runs, including its retry
				// scheduling.
				if (_IsStoreInitialized == false)
				{
					_Trace.Verbose("Certificates were not loaded yet. Loading them now.");
					LoadCertificatesFromDatabase();
				}
			}
		}

		/// <summary>
		/// With retries every 30 seconds, the "not available" message appears at most about once
		/// every fifth attempt.
		/// </summary>
		private static readonly TimeSpan MinimalWarningEmitInterval = TimeSpan.FromMinutes(2);

		/// <summary>
		/// Serves as the entry point for the first load and every retry, and returns at once after
		/// a successful load, so extra calls from the timer and reconnect event do nothing. It
		/// unsubscribes first, so the subscription made by ScheduleDeferredDatabaseLoad never piles
		/// up across retries.
		/// </summary>
		private void LoadCertificatesFromDatabase()
		{
			_DatabaseMonitor.Value.ConnectionRestored -= DatabaseOnConnectionRestored;

			if (_IsStoreInitialized)
			{
				return;
			}

			// An unknown connection state (null) counts as available, and a load is attempted.
			if (_DatabaseMonitor.Value.IsConnectionOk ?? true)
			{
				try
				{
					// Password errors are handled inside and never reach this catch. Any other
					// failure marks the connection broken and schedules a retry.
					ModifyCertificates(LoadCertificatesFromDatabase);
				}
				catch (Exception ex)
				{
					_Trace.ExceptionAsWarning(9182, ex, "Couldn't load the certificates from the local database. Trying again in a moment. "
															  + "Unless this error occurs repeatedly, no action on your side is required. Error: {0}", ex.Message);
					_DatabaseMonitor.Value.ReportBrokenConnection(ex);
					ScheduleDeferredDatabaseLoad();
				}
			}
			else
			{
				if (_LastLoadingInfoEmitAge == null
					|| _LastLoadingInfoEmitAge.Elapsed > MinimalWarningEmitInterval)
				{
					_Trace.Information("Apparently, the database connection is currently not available. Initialization of local certificates will be delayed until this issue is resolved.");
					_LastLoadingInfoEmitAge = System.Diagnostics.Stopwatch.StartNew();
				}

				// Each check that finds the database unavailable schedules another retry, so
				// attempts continue every 30 seconds until a load succeeds.
				ScheduleDeferredDatabaseLoad();
			}
		}

		/// <summary>
		/// Sets up two triggers, a callback after 30 seconds and the ConnectionRestored event.
		/// Whichever fires after a successful load returns early.
		/// </summary>
		private void ScheduleDeferredDatabaseLoad()
		{
			Dispatcher.RegisterCallback(TimeSpan.FromSeconds(30), LoadCertificatesFromDatabase);
			_DatabaseMonitor.Value.ConnectionRestored += DatabaseOnConnectionRestored;
		}

		private void DatabaseOnConnectionRestored(object sender, EventArgs eventArgs)
		{
			LoadCertificatesFromDatabase();
		}

		/// <summary>
		/// Reads all rows of this store, decodes them in parallel into new lists and saves any row
		/// fields filled in during decoding. Only then does it publish the lists and mark the store
		/// loaded.
		/// </summary>
		protected virtual void LoadCertificatesFromDatabase(CertificateDbContext context)
		{
			using (TraceOperation operation = _Trace.StartOperation("Loading certificates for store {0} from database.", StoreId))
			{
				try
				{
					var entries = new List<IX509CertificateInfo>();
					var pgpKeys = new List<PgpKey>();
					object contextLock = new object();

					// Entries are decoded in parallel. Every write to the result lists or to an
					// entity goes through contextLock, because List<T> and the tracked entities
					// are not thread-safe. The rows are read first, on this thread: under Mono,
					// SqlClient's reads over MARS wait for a thread-pool thread, which the loop's
					// workers, waiting for the next row, would hold.
					Parallel.ForEach(context.Certificates.Where(entry => entry.StoreId == StoreId).Execute(),
									entry => DeserializeCertificate(entry, entries, pgpKeys, contextLock));

					// Saves the Thumbprint and HasPrivateKey values filled in for rows whose
					// private-key flag was unknown.
					context.SaveChanges();

					// The lists replace the cache only after SaveChanges succeeded.
					Certificates = entries;
					_PgpKeys = pgpKeys;

					_Trace.Verbose("Found {0} certificates.", Certificates.Count);
				}
				catch (AggregateException aggregateException) when (aggregateException.InnerException is CertificatePasswordInvalidException)
				{
					// Parallel.ForEach wraps worker exceptions in an AggregateException, and the
					// filter checks its first inner exception. A password error leaves the cache
					// and _IsStoreInitialized untouched, so a later call, for example after a key
					// change, can load again.
					TraceCertificatePasswordInvalidError();
					return;
				}
				catch (CertificatePasswordInvalidException)
				{
					TraceCertificatePasswordInvalidError();
					return;
				}

				_Trace.Verbose("Certificates were loaded successful.");
				// On success, any open password issue for this store is marked resolved.
				_IssueService.ReportIssue(new CertificatePasswordIncorrectIssue(StoreId, true), IssueStatus.Resolved);

				_IsStoreInitialized = true;
			}
		}

		private void TraceCertificatePasswordInvalidError()
		{
			// Opens the password issue as confirmed. The Resolved report on a later successful
			// load closes it.
			_IssueService.ReportIssue(new CertificatePasswordIncorrectIssue(StoreId, false), IssueStatus.Confirmed);
			_Trace.Error(3002, "The certificates could not be loaded from the database. The password provided in the configuration is not correct. Please specify the correct password in the advanced settings configuration dialog.");
		}

		/// <summary>
		/// Runs on worker threads of the parallel load. An X509 row that fails in both formats is
		/// skipped. A PGP row has no such fallback, so its parse error propagates out of the whole
		/// load.
		/// </summary>
		private void DeserializeCertificate(Certificate entry, [NotNull] ICollection<IX509CertificateInfo> certificateStore, [NotNull] ICollection<PgpKey> pgpKeyStore,
											object contextLock)
		{
			if (certificateStore == null)
				throw new ArgumentNullException(nameof(certificateStore));
			if (pgpKeyStore == null)
				throw new ArgumentNullException(nameof(pgpKeyStore));

			if (entry.KeyType == KeyType.X509)
			{
				X509Certificate2 deserializedCertificate = DeserializeCertificate(entry, contextLock);

				if (deserializedCertificate != null)
				{
					lock (contextLock)
					{
						certificateStore.Add(new X509CertificateInfo(deserializedCertificate));
					}
				}
			}
			else if (entry.KeyType == KeyType.Pgp)
			{
				PgpKey pgpKey = PgpKey.ParseFromDatabase(entry.SerializedCertificate.ToArray(), _SecureDataService);
				lock (contextLock)
				{
					pgpKeyStore.Add(pgpKey);
				}
			}
		}

		/// <summary>
		/// The format follows HasPrivateKey: false reads plain certificate bytes, true reads
		/// protected bytes, and null tries protected first and falls back to plain. Password errors
		/// always propagate. Entity writes take contextLock, because parallel workers share the
		/// tracked entities.
		/// </summary>
		private X509Certificate2 DeserializeCertificate(Certificate entry, object contextLock)
		{
			if (entry.HasPrivateKey != null)
			{
				if (entry.HasPrivateKey.Value == false)
				{
					return DeserializePublicCertificate(entry);
				}

				return DeserializePrivateCertificate(entry);
			}

			X509Certificate2 certificate;

			try
			{
				certificate = DeserializePrivateCertificate(entry);
			}
			catch (CertificatePasswordInvalidException)
			{
				// Rethrown so that a wrong password is not mistaken for a certificate without a
				// private key.
				throw;
			}
			catch
			{
				try
				{
					certificate = DeserializePublicCertificate(entry);

					lock (contextLock)
					{
						entry.HasPrivateKey = false;
					}
				}
				catch (Exception ex)
				{
					TraceDeserializationError(ex, entry.Thumbprint);
					// A row readable in neither format is logged and skipped by returning null.
					return null;
				}
			}

			lock (contextLock)
			{
				// The thumbprint is taken from the decoded certificate, overwriting the stored
				// value.
				entry.Thumbprint = certificate.Thumbprint;
				entry.HasPrivateKey = certificate.HasPrivateKey;
			}

			return certificate;
		}

		private void TraceDeserializationError(Exception exception, string thumbprint)
		{
			// Builds a multi-line warning 3001 with thumbprint, store, error message and the
			// formatted exception details.
			PooledStringBuilder tracebuffer = PooledStringBuilder.GetInstance();
			StringBuilder builder = tracebuffer.Builder;
			builder.AppendLine("The certificate could not be loaded from the data store.");
			builder.AppendLine();
			builder.AppendFormat("Thumbprint: {0}", thumbprint);
			builder.AppendLine();
			builder.AppendFormat("Store: {0}", StoreId);
			builder.AppendLine();
			builder.AppendFormat("Error: {0}", exception.Message);
			builder.AppendLine();
			builder.AppendLine("Technical details:");
			exception.FormatException(builder);
			_Trace.Warning(3001, tracebuffer.ToStringAndFree());
		}

		private X509Certificate2 DeserializePublicCertificate(Certificate entry)
		{
			_Trace.Verbose("Deserializing public certificate entry {0}", entry.Thumbprint);
			// Reads the bytes without a password. EphemeralKeySet keeps any key material in memory
			// instead of a persisted key store.
			var certificate = new X509Certificate2(entry.SerializedCertificate.ToArray(), default(string),
													X509KeyStorageFlags.Exportable | X509KeyStorageFlags.EphemeralKeySet);
			_Trace.Verbose("Successfully deserialized certificate '{0}' (Thumbprint {1})", certificate.Subject, certificate.Thumbprint);
			return certificate;
		}

		/// <summary>
		/// Decrypts through the secure data service. A DecryptFailed error becomes
		/// CertificatePasswordInvalidException, which the load treats as a wrong password. Any
		/// other cryptographic error is logged as warning 1561 and rethrown.
		/// </summary>
		private X509Certificate2 DeserializePrivateCertificate(Certificate entry)
		{
			try
			{
				_Trace.Verbose("Trying to deserialize certificate {0} using the current encryption key.", entry.Thumbprint);
				X509Certificate2 certificate = _SecureDataService.UnprotectCertificate(entry.SerializedCertificate.ToArray(),
																						X509KeyStorageFlags.Exportable | X509KeyStorageFlags.EphemeralKeySet);
				_Trace.Verbose("Successfully deserialized certificate '{0}' (Thumbprint {1}, HasPrivateKey: {2})", certificate.Subject, certificate.Thumbprint,
								certificate.HasPrivateKey);
				return certificate;
			}
			catch (System.Security.Cryptography.CryptographicException crytoException)
			{
				if (crytoException.GetCryptographicError() == CryptoErrorCode.DecryptFailed)
				{
					throw new CertificatePasswordInvalidException();
				}

				_Trace.ExceptionAsWarning(1561, crytoException, "Could not load certificate with thumbprint {0} from the database store {1}. Error: {2}",
											entry.Thumbprint, StoreId, crytoException.Message);
				throw;
			}
		}

		/// <summary>
		/// Acts as the inverse of the two deserialize methods. A certificate without a private key
		/// is exported as plain certificate bytes, which DeserializePublicCertificate reads. One
		/// with a key is checked for key access and then protected, matching
		/// DeserializePrivateCertificate.
		/// </summary>
		private byte[] SerializeCertificate([NotNull] X509Certificate2 certificate)
		{
			if (certificate == null)
			{
				throw new ArgumentNullException(nameof(certificate));
			}

			if (certificate.HasPrivateKey == false)
			{
				_Trace.Verbose("Serializing public certificate '{0}' (Thumbprint {1}) to database.", certificate.Subject, certificate.Thumbprint);
				return certificate.Export(X509ContentType.Cert);
			}

			_Trace.Verbose("Serializing private certificate '{0}' (Thumbprint {1}) to database.", certificate.Subject, certificate.Thumbprint);

			if (certificate.HasPrivateKey)
			{
				_Trace.Verbose("Checking access to the private key of the certificate");
				certificate.VerifyPrivateKeyAccess();
			}

			byte[] result = _SecureDataService.Protect(certificate);
			_Trace.Verbose("Access to the private key was possible. The serialized certificate has a size of {0} bytes.", result.Length);
			return result;
		}

		[System.Diagnostics.DebuggerStepThrough]
		private void ModifyCertificates(Action<CertificateDbContext> action)
		{
			// Adapts a void action to the generic overload by returning null, so both share the
			// lock and the context handling.
			ModifyCertificates(context =>
			{
				action(context);
				return null as object;
			});
		}

		[System.Diagnostics.DebuggerStepThrough]
		private T ModifyCertificates<T>(Func<CertificateDbContext, T> action)
		{
			lock (_KeysLock)
			{
				using (CertificateDbContext context = _Database.CreateDbContext<CertificateDbContext>())
				{
					return action(context);
				}
			}
		}

		#endregion
	}
}
