/*
 * Stores per-partner cryptographic, content-filter and URL-protection settings in a database table
 * keyed by domain and local part. A '*' acts as a wildcard: a (domain, '*') row covers a whole
 * domain, and ('*', '*') is the global default. Reads resolve each value from the most specific
 * row down to the least specific one. Writes create the row on demand, save it, and then hand the
 * changed rows to the replication service; incoming artefacts come back through the handlers wired
 * in the constructor. Symmetric passwords are kept protected by the secure-data service and are
 * re-encrypted when its key changes. Key selection for outgoing mail combines stored settings,
 * locally stored partner keys and an optional external lookup with a time limit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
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
using Brarebex.EvdaDor.Data.Linq;
using Brarebex.EvdaDor.Mime;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Security.KeyManagement;
using Brarebex.EvdaDor.Text;
using Brarebex.EvdaDor.WebServices;
using Brarebex.Security.Cryptography.Keys;

namespace Brarebex.EvdaDor.Security.Cryptography
{
	/// <summary>
	/// Partner keys use the base key store for storage and replication, but the hooks near the end
	/// report no active key, so the store keeps partner keys without choosing one per address.
	/// </summary>
	public class PartnerService : KeyStore<PartnerServiceDbContext, PartnerCryptographicKey, PublicMailKeyReference>, IPartnerService
	{
		#region Fields

		/// <summary>
		/// Completed tasks that are returned when the requested technology rules out S/MIME or PGP.
		/// Callers can await them like a real read, with no database query and no new task
		/// allocated per call.
		/// </summary>
		private static readonly Task<IReadOnlyCollection<X509Certificate2>> EmptyCertificateCollectionTask = Task.FromResult<IReadOnlyCollection<X509Certificate2>>(new X509Certificate2[0]);
		private static readonly Task<IReadOnlyCollection<IPgpKey>> EmptyPgpKeyCollectionTask = Task.FromResult<IReadOnlyCollection<IPgpKey>>(new IPgpKey[0]);

		private readonly ICertificateService _CertificateService;
		/// <summary>
		/// Lazy, so the lookup service is resolved only when a recipient has no stored key of
		/// either kind and external lookup is enabled; LookupKeysAsync is the only place that
		/// touches Value.
		/// </summary>
		private readonly Lazy<ICryptographicKeyLookupService> _CryptographicKeyLookupService;
		private readonly ISecureDataService _SecureDataService;
		private readonly IReplicationService _ReplicationService;
		/// <summary>
		/// Allows at most eight database operations at once across the paths that acquire it. Each
		/// Wait or WaitAsync is paired with a Release in a finally block that is entered only after
		/// the slot was obtained. A cancelled WaitAsync therefore throws without taking a slot, and
		/// a failure after acquiring one cannot leak it.
		/// </summary>
		private readonly SemaphoreSlim _DatabaseThrottle = new SemaphoreSlim(8, 8);
		/// <summary>
		/// Upper bound for one external key lookup. It is not readonly, so code in the same
		/// assembly can change it, and each lookup reads the current value when it creates its
		/// timeout source.
		/// </summary>
		internal static TimeSpan ExternalKeyLookupTimeout = TimeSpan.FromSeconds(15);
		/// <summary>
		/// Shared empty results returned when lookup is disabled, cancelled or finds nothing in
		/// time.
		/// </summary>
		private static readonly IReadOnlyCollection<X509Certificate2> EmptyCertificateCollection = new X509Certificate2[0];
		private static readonly IReadOnlyCollection<IPgpKey> EmptyPgpKeyCollection = new IPgpKey[0];

		#endregion

		#region Events
		/// <summary>
		/// Raised only through RaiseSymmetricPasswordChange. That happens when a password is
		/// written by AddOrUpdatePartnerAsync, SetSymmetricEncryptionPasswordAsync or a replicated
		/// update. The arguments carry the address and a flag telling whether a password is now
		/// set, never the password itself.
		/// </summary>
		public event EventHandler<SymmetricKeyChangedEventArgs> SymmetricKeyChanged;

		/// <summary>
		/// Raised only after replicated partner settings have been applied or removed; the local
		/// write methods in this class do not raise it.
		/// </summary>
		public event EventHandler PartnerSettingsChanged;

		#endregion
		#region Constructors

		/// <summary>
		/// Checks and stores the dependencies, then attaches to two sources of change. The first is
		/// the secure-data key-change event, which starts password re-encryption. The second is the
		/// replication service, for three artefact types. The certificate service is stored without
		/// a null check and is needed later to import and remove keys.
		/// </summary>
		public PartnerService(
			[NotNull] Lazy<IDatabaseService> databaseService,
			Brarebex.EvdaDor.Security.ICertificateService certificateService,
			[NotNull] Lazy<ICryptographicKeyLookupService> cryptographicKeyLookupService,
			[NotNull] Brarebex.EvdaDor.Security.ISecureDataService secureDataService,
			[NotNull] Brarebex.EvdaDor.Replication.IReplicationService replicationService,
			[NotNull] Lazy<Brarebex.EvdaDor.Cryptography.ICertificateValidator> certificateValidator)
			: base(databaseService, certificateService, replicationService, certificateValidator)
		{
			_CertificateService = certificateService;
			_CryptographicKeyLookupService = cryptographicKeyLookupService ?? throw new ArgumentNullException(nameof(cryptographicKeyLookupService));
			_SecureDataService = secureDataService ?? throw new ArgumentNullException(nameof(secureDataService));
			// Every change of the service encryption key leads to OnServiceEncryptionKeyChanged,
			// which transcodes all stored partner passwords.
			_SecureDataService.ServiceEncryptionKeyChanged += OnServiceEncryptionKeyChanged;

			_ReplicationService = replicationService ?? throw new ArgumentNullException(nameof(replicationService));
			// Chained subscriptions: updated settings go to ProcessPartnerSettingsUpdates, removed
			// settings go to ProcessRemovedPartnerSettings, and partner key updates go to
			// ProcessKeySynchronization.
			_ReplicationService.SubscribeTo<PartnerSettingsUpdatedReplicationArtefact>(ProcessPartnerSettingsUpdates)
				.SubscribeTo<PartnerSettingsRemovedReplicationArtefact>(ProcessRemovedPartnerSettings)
				.SubscribeTo<PartnerKeyUpdateReplicationArtefact>(ProcessKeySynchronization);
		}

		/// <summary>
		/// Re-encrypts every stored partner password under the new service key while holding one
		/// throttle slot. An entry whose transcoding throws keeps its previous bytes, because the
		/// assignment only happens when TranscodeBuffer returns. All successful entries are written
		/// with one SaveChanges. Failures are split into domain-wide rows (local part '*') and
		/// single addresses and reported in one error trace, whose text names the repair cmdlet.
		/// </summary>
		private void OnServiceEncryptionKeyChanged(object sender, ServiceEncryptionKeyChangedEventArgs e)
		{
			var pendingDomains = new List<string>();
			var pendingPartners = new List<EmailAddress>();
			// This is a void event handler, so the throttle is taken synchronously, and the
			// raising thread blocks until one of the eight slots is free.
			_DatabaseThrottle.Wait();
			try
			{
				using (var context = CreateDbContext())
				{
					// Iterates every tracked partner row, including rows without a password; the
					// event arguments decide how a null buffer is handled.
					foreach (var partners in context.Partners)
					{
						try
						{
							partners.SymmetricEncryptionPassword = e.TranscodeBuffer(partners.SymmetricEncryptionPassword);
						}
						catch (Exception exception)
						{
							Trace.ExceptionAsVerbose(exception,
								"Failed to re-encrypt the partner password for '{0}@{1}'", partners.LocalPart,
								partners.Domain);
							// A '*' local part marks a domain-wide row, so it is reported by
							// domain. The global ('*', '*') row would appear in that list as
							// domain '*'.
							if (partners.LocalPart == "*")
							{
								pendingDomains.Add(partners.Domain);
							}
							else
							{
								// Single-address rows are reported as full addresses, built from
								// the stored local part and domain.
								pendingPartners.Add(new EmailAddress(partners.LocalPart, partners.Domain));
							}
						}
					}

					// Saves even when some entries failed, so the successful re-encryptions
					// persist. The failed rows are not modified and still hold their previous
					// bytes, which GetAddressesForUndecryptableSymmetricEncryptionPasswords can
					// later detect.
					context.SaveChanges();
				}
			}
			finally
			{
				_DatabaseThrottle.Release();
			}

			// Nothing is reported when every password was transcoded. Otherwise the message lists
			// the domains first, then the users, with a blank line between them only when both
			// lists are non-empty.
			if (pendingDomains.Any() || pendingPartners.Any())
			{
				var pendingText = PooledStringBuilder.GetInstance();
				pendingText.Builder.AppendLine(
					"The 'Sensitive data protection' password has been changed and some partner passwords could not be re-encrypted");
				pendingText.Builder.AppendLine(
					"The partner passwords can be repaired using the PowerShell Cmdlet 'Repair-NspUndecryptablePartnerPassword'.");
				pendingText.Builder.AppendLine();
				if (pendingDomains.Any())
				{
					pendingText.Builder.AppendLineFormat(
						"The partner password for the following domains could not be re-encrypted:\n{0}",
						pendingDomains.Join("\n"));
				}

				if (pendingDomains.Any() && pendingPartners.Any())
				{
					pendingText.Builder.AppendLine();
				}

				if (pendingPartners.Any())
				{
					pendingText.Builder.AppendLineFormat(
						"The partner password for the following users could not be re-encrypted:\n{0}",
						pendingPartners.Select(x => x.Address).Join("\n"));
				}
				Trace.Error(23895, pendingText.ToStringAndFree());
			}
		}

		/// <summary>
		/// Iterator method: nothing runs until the replication service enumerates the result, and
		/// each artefact is applied before its id is yielded. Artefacts with a local part remove
		/// that one address as a replication event, which means no re-replication and no
		/// certificate removal. Artefacts without one remove the whole domain, without replicating
		/// it but with its certificates. PartnerSettingsChanged fires only when enumeration reaches
		/// the end.
		/// </summary>
		private IEnumerable<Guid> ProcessRemovedPartnerSettings(ReplicationData<PartnerSettingsRemovedReplicationArtefact> data)
		{
			foreach (var artifact in data.Artefacts)
			{
				if (artifact.Artifact.LocalPart.IsNotNullOrEmpty())
				{
					// Blocks on the async removal because an iterator cannot await.
					// ConfigureAwait(false) keeps the continuation from being posted back to a
					// captured context while this thread waits for it.
					RemoveAddressAsync(EmailAddress.Create(artifact.Artifact.LocalPart, artifact.Artifact.Domain, false).AsEnumerable(), true)
						.ConfigureAwait(false).GetAwaiter().GetResult();
				}
				else
				{
					// A null or empty local part means a domain removal, which matches the
					// artefact RemoveDomainAsync sends with a null local part.
					RemoveDomainAsync(artifact.Artifact.Domain, false).ConfigureAwait(false).GetAwaiter().GetResult();
				}

				yield return artifact.Id;
			}

			PartnerSettingsChanged.Raise(this);
		}

		/// <summary>
		/// Applies the whole batch eagerly, then reports every artefact id as processed. That
		/// includes artefacts for the same address that were collapsed into the last one of the
		/// batch.
		/// </summary>
		internal IEnumerable<Guid> ProcessPartnerSettingsUpdates(ReplicationData<PartnerSettingsUpdatedReplicationArtefact> data)
		{
			ProcessPartnerSettingsUpdate(data);

			return data.Artefacts.Select(e => e.Id);
		}

		/// <summary>
		/// Finds partners whose stored password cannot be decrypted with the current service key.
		/// It attempts a decryption for every row and collects the rows that throw; the decrypted
		/// values are thrown away. Rows without a password get null from the decryption helper
		/// without a service call, so they are never listed.
		/// </summary>
		public IEnumerable<EmailAddress> GetAddressesForUndecryptableSymmetricEncryptionPasswords()
		{
			var result = new List<EmailAddress>();

			using (var context = CreateDbContext())
			{
				foreach (var entry in context.Partners)
				{
					try
					{
						GetDecryptedSymmetricEncryptionPassword(entry);
					}
					catch
					{
						result.Add(EmailAddress.Create(entry.LocalPart, entry.Domain, false));
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Decrypts each listed partner's password with the supplied password instead of the
		/// current service key, then protects it again with the current key. Addresses without a
		/// row, or whose password the supplied one cannot decrypt, are skipped without error. Only
		/// repaired rows are saved, replicated and returned. Example: three addresses, one without
		/// a row and one that fails to decrypt, give one saved, replicated and returned address.
		/// </summary>
		public IEnumerable<EmailAddress> RepairPartnerPasswords(
			IEnumerable<EmailAddress> addresses,
			string password)
		{
			var results = new List<PartnerSetting>();

			using (var context = CreateDbContext())
			{
				foreach (var address in addresses)
				{
					// Find takes the composite key in the order domain, local part, matching every
					// other Find call in this class.
					var entry = context.Partners.Find(address.Domain, address.LocalPart);
					if (entry == null)
					{
						continue;
					}

					string decryptedPassword;
					try
					{
						// A row with a null password yields null here.
						// EncryptSymmetricPassword(null) stores null again, so such a row counts
						// as repaired and is returned.
						decryptedPassword = GetDecryptedSymmetricEncryptionPassword(entry, password);
					}
					catch
					{
						continue;
					}

					entry.SymmetricEncryptionPassword = EncryptSymmetricPassword(decryptedPassword);
					results.Add(entry);
				}

				context.SaveChanges();

				// Replicated after the save, so the artefacts carry the newly protected bytes; no
				// SymmetricKeyChanged event is raised for repaired rows.
				ReplicatePartnerSettings(results, _ReplicationService.Replicate);
				return results.Select(p => EmailAddress.Create(p.LocalPart, p.Domain, false));
			}
		}

		/// <summary>
		/// Clears the stored password of each listed address that has a row, saves once, and
		/// replicates the cleared rows. Unknown addresses are ignored, and no SymmetricKeyChanged
		/// event is raised here.
		/// </summary>
		public void ResetPartnerPasswords(
			IEnumerable<EmailAddress> addresses)
		{
			var results = new List<PartnerSetting>();

			using (var context = CreateDbContext())
			{
				foreach (var address in addresses)
				{
					var entry = context.Partners.Find(address.Domain, address.LocalPart);
					if (entry == null)
					{
						continue;
					}

					entry.SymmetricEncryptionPassword = null;
					results.Add(entry);
				}

				context.SaveChanges();

				ReplicatePartnerSettings(results, _ReplicationService.Replicate);
			}
		}

		/// <summary>
		/// Turns the rows into update artefacts lazily, so CreateUpdateReplicationArtefact runs
		/// while the handler enumerates. Local writes use the replication service; replicated
		/// updates on the management role pass their own data.Replicate instead.
		/// </summary>
		protected void ReplicatePartnerSettings(IEnumerable<PartnerSetting> setting,
			Action<IEnumerable<ReplicationArtifact>> replicationHandler = null)
		{
			(replicationHandler ?? _ReplicationService.Replicate)(
				setting.Select(CreateUpdateReplicationArtefact));
		}

		/// <summary>
		/// Builds the replicated form of one row. The global ('*', '*') row is sent as
		/// EmailAddress.Empty, which ProcessPartnerSettingsUpdate maps back to ('*', '*'). A domain
		/// row travels as an ordinary address whose local part is '*'. The password travels as the
		/// stored protected bytes, and all URL fields are copied, including the rewrite flags.
		/// </summary>
		protected PartnerSettingsUpdatedReplicationArtefact CreateUpdateReplicationArtefact(PartnerSetting setting)
		{
			Trace.Verbose("Updating partner {0}@{1}", setting.LocalPart, setting.Domain);
			return new PartnerSettingsUpdatedReplicationArtefact(
				setting.Domain == "*" && setting.LocalPart == "*"
					? EmailAddress.Empty
					: EmailAddress.Create(setting.LocalPart, setting.Domain, false),
				setting.PreferredTechnology,
				null,
				setting.SymmetricEncryptionPassword,
				setting.AreAlgorithmsPinned,
				setting.SignatureAlgorithm,
				setting.SignaturePaddingAlgorithm,
				setting.EncryptionAlgorithm,
				setting.EncryptionPaddingAlgorithm,
				setting.InboundContentFilterSet,
				setting.OutboundContentFilterSet,
				new UrlProtectionSettings
				{
					TrustedEmails = setting.UrlProtectionTrustedMails,
					UntrustedEmails = setting.UrlProtectionUntrustedMails,
					LinkTracking = setting.IsLinkTrackingEnabled,
					RewriteUrlsInAttachmentsTrustedMails = setting.RewriteUrlsInAttachmentsTrustedMails,
					RewriteUrlsInAttachmentsUntrustedMails = setting.RewriteUrlsInAttachmentsUntrustedMails,
					RewriteHostnamesTrustedMails = setting.RewriteHostnamesTrustedMails,
					RewriteHostnamesUntrustedMails = setting.RewriteHostnamesUntrustedMails
				});
		}

		/// <summary>
		/// Summarises a partner row as its address plus a CRC-64 of selected fields, giving a
		/// checksum that can be compared across nodes. hashCoverage picks the fields: Full covers
		/// filter sets, the two algorithms, the technology, the password and three URL settings;
		/// the other values cover the filter sets only, optionally with the password. Padding,
		/// pinning and the rewrite flags are in no coverage, so changing them leaves the checksum
		/// as it was.
		/// </summary>
		[NotNull]
		protected PartnerStatus CreatePartnerStatus([NotNull] PartnerSetting settings, PartnerSettingsHashCoverage hashCoverage)
		{
			if (settings == null) throw new ArgumentNullException(nameof(settings));
			Enum<PartnerSettingsHashCoverage>.EnsureValueIsDefined(hashCoverage);

			string data;
			switch (hashCoverage)
			{
				case PartnerSettingsHashCoverage.Full:
					// Values are concatenated without separators, and nulls add nothing. Example:
					// inbound 'A' and outbound null under ContentFilterSetOnly hash the string
					// 'A'. The password contributes the hex form of its protected bytes, so
					// protecting the same password again with a new key changes the checksum.
					data = settings.InboundContentFilterSet +
						   settings.OutboundContentFilterSet +
						   settings.EncryptionAlgorithm +
						   settings.SignatureAlgorithm +
						   settings.PreferredTechnology +
						   settings.SymmetricEncryptionPassword?.ToHexString() +
						   settings.UrlProtectionTrustedMails +
						   settings.UrlProtectionUntrustedMails +
						   settings.IsLinkTrackingEnabled;
					break;
				case PartnerSettingsHashCoverage.ContentFilterSetOnly:
					data = settings.InboundContentFilterSet +
						   settings.OutboundContentFilterSet;
					break;
				case PartnerSettingsHashCoverage.ContentFilterSetWithSymmetricEncryptionPassword:
					data = settings.InboundContentFilterSet +
					       settings.OutboundContentFilterSet +
						   settings.SymmetricEncryptionPassword?.ToHexString();
					break;
				default:
					throw new InvalidEnumArgumentException(nameof(hashCoverage), (int)hashCoverage,
						typeof(PartnerSettingsHashCoverage));
			}

			var crc = Crc64.Compute(data);

			return new PartnerStatus(
				EmailAddress.Create(settings.LocalPart, settings.Domain, false), crc);
		}

		/// <summary>
		/// Applies a batch of replicated updates in one context. Artefacts are grouped by address
		/// and only the last one of each group is applied, so the final state in the batch wins.
		/// Each row is looked up among already-tracked entities, then in the database, and created
		/// if missing; its fields are then overwritten from the artefact. After the save, password
		/// events are raised, the management role forwards the rows again, and
		/// PartnerSettingsChanged fires.
		/// </summary>
		private void ProcessPartnerSettingsUpdate(ReplicationData<PartnerSettingsUpdatedReplicationArtefact> data)
		{
			using (var context = CreateDbContext())
			{
				using (Trace.StartOperation("Processing partner updates"))
				{
					var changedEntriesList = new List<PartnerSetting>();
					var replicationKeyDictionary = new Dictionary<EmailAddress, byte[]>();
					foreach (var artifactInfo in data.Artefacts
						.GroupBy(e => e.Artifact.EmailAddress)
						.Select(e => e.Last()))
					{
						Trace.Verbose("Processing {0}", artifactInfo.Artifact.EmailAddress);
						var artifact = artifactInfo.Artifact;

						// Tracked entities are matched case-insensitively before falling back to
						// Find. An artefact whose address is null or empty targets the global
						// ('*', '*') row.
						var entry = (artifact?.EmailAddress?.IsNotNullOrEmpty() == true
							? context.Partners.Local.FirstOrDefault(
								  e =>
									  string.Equals(e.Domain, artifact.EmailAddress.Domain, StringComparison.OrdinalIgnoreCase) &&
									  string.Equals(e.LocalPart, artifact.EmailAddress.LocalPart, StringComparison.OrdinalIgnoreCase)
							  ) ??
							  context.Partners.Find(artifact.EmailAddress.Domain, artifact.EmailAddress.LocalPart)
							: context.Partners.Local.FirstOrDefault(e => e.Domain == "*" && e.LocalPart == "*") ??
							  context.Partners.Find("*", "*")
							);

						if (entry == null)
						{
							Trace.Verbose("Creating new partner");
							entry = context.Partners.Create();
							// Uses the same empty-address test as the lookup above, so a new row
							// gets either the artefact's address or the global wildcard key.
							if (artifact?.EmailAddress?.IsNullOrEmpty() == false)
							{
								entry.Domain = artifact.EmailAddress.Domain;
								entry.LocalPart = artifact.EmailAddress.LocalPart;
							}
							else
							{
								entry.Domain = "*";
								entry.LocalPart = "*";
							}

							context.Partners.Add(entry);
						}

						// Every setting is overwritten, nulls included. An artefact without a
						// UrlProtection block therefore clears all URL fields of the row.
						entry.EncryptionAlgorithm = artifact.EncryptionAlgorithm;
						entry.PreferredTechnology = artifact.PreferredTechnology;
						entry.SignatureAlgorithm = artifact.SignatureAlgorithm;
						entry.SignaturePaddingAlgorithm = artifact.SignaturePaddingAlgorithm;
						entry.AreAlgorithmsPinned = artifact.AreAlgorithmsPinned;
						entry.EncryptionPaddingAlgorithm = artifact.EncryptionPaddingAlgorithm;
						entry.UrlProtectionTrustedMails = artifact.UrlProtection?.TrustedEmails;
						entry.UrlProtectionUntrustedMails = artifact.UrlProtection?.UntrustedEmails;
						entry.IsLinkTrackingEnabled = artifact.UrlProtection?.LinkTracking;
						entry.RewriteUrlsInAttachmentsTrustedMails = artifact.UrlProtection?.RewriteUrlsInAttachmentsTrustedMails;
						entry.RewriteUrlsInAttachmentsUntrustedMails = artifact.UrlProtection?.RewriteUrlsInAttachmentsUntrustedMails;
						entry.RewriteHostnamesTrustedMails = artifact.UrlProtection?.RewriteHostnamesTrustedMails;
						entry.RewriteHostnamesUntrustedMails = artifact.UrlProtection?.RewriteHostnamesUntrustedMails;

						// Protected bytes in the artefact are stored as they are. Otherwise the
						// plain password is protected locally, and an empty or null one stores
						// null.
						if (artifact.SymmetricEncryptionPasswordEncrypted.IsNotNullOrEmpty())
						{
							entry.SymmetricEncryptionPassword = artifact.SymmetricEncryptionPasswordEncrypted;
						}
						else
						{
							Trace.Verbose(artifact.SymmetricEncryptionPassword.IsNullOrEmpty()
								? "Symmetric password is empty."
								: "Symmetric password is set.");

							entry.SymmetricEncryptionPassword = EncryptSymmetricPassword(artifact.SymmetricEncryptionPassword);
						}

						if (artifact.EmailAddress != null)
						{
							// Keyed by address, so each address raises a single event even if it
							// was updated more than once. The event's has-password flag comes only
							// from the artefact's protected bytes. The global row, sent as
							// EmailAddress.Empty, is included here because only a null address is
							// skipped.
							replicationKeyDictionary[artifact.EmailAddress] = artifact.SymmetricEncryptionPasswordEncrypted;
						}

						entry.InboundContentFilterSet = artifact.InboundContentFilterSet;
						entry.OutboundContentFilterSet = artifact.OutboundContentFilterSet;

						changedEntriesList.Add(entry);
					}

					// Saved before any event is raised or the rows are forwarded, so listeners and
					// replicas see the stored state.
					context.SaveChangesClientWins();

					foreach (var replicationKeyDictionaryItem in replicationKeyDictionary)
					{
						RaiseSymmetricPasswordChange(replicationKeyDictionaryItem.Key, replicationKeyDictionaryItem.Value);
					}

					if (ServiceManagement.CurrentRole == EvdaDorRoles.ManagementService)
					{
						// Replicate to ensure that an updated target has been replicated to both servers
						ReplicatePartnerSettings(changedEntriesList, data.Replicate);
					}

					PartnerSettingsChanged.Raise(this);
				}
			}
		}

		/// <summary>
		/// Reports only whether a password exists, never its bytes; null or empty bytes count as no
		/// password.
		/// </summary>
		private void RaiseSymmetricPasswordChange([NotNull] EmailAddress address, [CanBeNull] byte[] password)
		{
			if (address == null) throw new ArgumentNullException(nameof(address));

			SymmetricKeyChanged.Raise(this,
				new SymmetricKeyChangedEventArgs(address, password.IsNotNullOrEmpty()));
		}
		#endregion

		#region Read and manage partner settings

		/// <summary>
		/// Validates the enum arguments, then resolves every address through the single-address
		/// overload, with the per-address tasks started together. keyLookupBehaviour is checked
		/// with an extra true argument that the other checks do not pass. Closing the database
		/// connection on cancellation surfaces as a SqlException, which is turned into
		/// OperationCanceledException when the token is cancelled.
		/// </summary>
		public async Task<IEnumerable<RecipientSignatureSettings>> GetCryptographicPreferencesAsync(
			IEnumerable<EmailAddress> addresses, CryptograhicTechnologies supportedTechnologies, KeyOperation keyOperation,
			CryptographicPreference cryptographicPreference, CryptographicKeyLookupBehaviour keyLookupBehaviour,
			CancellationToken cancellationToken)
		{
			if (addresses == null) throw new ArgumentNullException(nameof(addresses));
			Enum<KeyOperation>.EnsureValueIsDefined(keyOperation);
			Enum<CryptograhicTechnologies>.EnsureValueIsDefined(supportedTechnologies);
			Enum<CryptographicPreference>.EnsureValueIsDefined(cryptographicPreference);
			Enum<CryptographicKeyLookupBehaviour>.EnsureValueIsDefined(keyLookupBehaviour, true);

			using (Trace.StartOperation("Retrieving cryptographic preferences"))
			{
				try
				{
					Trace.Verbose("Intended operation: {0}; Preference: {1}; Lookup behaviour: {2}", keyOperation, cryptographicPreference, keyLookupBehaviour);
					// Each per-address call takes a throttle slot for its database work. With many
					// addresses at most eight query at once while the rest wait; external lookups
					// run after the slot is released.
					var results = await addresses.Select(a => GetCryptographicPreferencesAsync(a, supportedTechnologies, keyOperation, cryptographicPreference, keyLookupBehaviour, cancellationToken))
						.WhenAll(TaskExecutionMode.Parallel);
					return results;
				}
				catch (Exception ex) when (ex is System.Data.SqlClient.SqlException && cancellationToken.IsCancellationRequested)
				{
					// Cancellation is done by closing the database connection -> that results in an SqlException and not in a OperationCanceledException. Translate it correctly.
					throw new OperationCanceledException();
				}
			}
		}

		/// <summary>
		/// Chooses signing and encryption for one recipient in three stages. It resolves stored
		/// preferences from the most specific row, reads stored keys for the resolved technology,
		/// and, if there are none, optionally looks keys up outside. The decision then tries S/MIME
		/// before PGP. It falls back to signing-only settings when EncryptAndSign is asked for
		/// without a usable key, and otherwise turns both off.
		/// </summary>
		private async Task<RecipientSignatureSettings> GetCryptographicPreferencesAsync(
			EmailAddress address, CryptograhicTechnologies supportedTechnologies,
			KeyOperation keyOperation, CryptographicPreference cryptographicPreference,
			CryptographicKeyLookupBehaviour keyLookupBehaviour, CancellationToken cancellationToken)
		{
			try
			{
				Trace.Verbose("Processing address {0}", address);

				CryptographicTechnologyPreference? availableTechnology = null;
				MessageIntegrityCheckAlgorithm? signatureAlgorithm = null;
				RsaSignaturePadding? rsaSignaturePaddingAlgorithm = null;
				EncryptionAlgorithm? encryptionAlgorithm = null;
				RsaEncryptionPadding? rsaEncryptionPaddingAlgorithm = null;
				bool algorithmsArePinned = false;

				// The slot covers the three settings queries and the two stored-key reads. It is
				// released before any external lookup, so a slow lookup does not hold one of the
				// eight slots.
				await _DatabaseThrottle.WaitAsync(cancellationToken);
				IReadOnlyCollection<X509Certificate2> encryptionCertificates;
				IReadOnlyCollection<IPgpKey> pgpKeys;
				try
				{
					using (var context = CreateDbContext())
					{
						// Three separate no-tracking queries: exact address, domain-wide ('*'
						// local part) and global ('*', '*'). Each value below takes the first
						// non-null value in that order.
						var partnerSettingSpecific =
							await
								context.Partners.AsNoTracking()
									.Where(
										e =>
											e.Domain == address.Domain && e.LocalPart == address.LocalPart)
									.ToListAsync(cancellationToken);

						var partnerSettingGenericLocal =
							await
								context.Partners.AsNoTracking()
									.Where(
										e =>
											e.Domain == address.Domain && e.LocalPart == "*")
									.ToListAsync(cancellationToken);

						var partnerSettingGenericGlobal =
							await
								context.Partners.AsNoTracking()
									.Where(
										e =>
											e.Domain == "*" && e.LocalPart == "*")
									.ToListAsync(cancellationToken);

						Trace.Verbose("Found {0} partner settings.", partnerSettingSpecific.Count + partnerSettingGenericLocal.Count + partnerSettingGenericGlobal.Count);

						// Example: no exact row, domain row Sha1, global row Sha256. Sha1 is taken
						// from the domain row and then raised to Sha256 by the switch below, so
						// Sha1 never reaches the returned settings.
						signatureAlgorithm = partnerSettingSpecific.Select(e => e.SignatureAlgorithm)
							.FirstOrDefault(e => e.HasValue) ??
						                     partnerSettingGenericLocal.Select(e => e.SignatureAlgorithm)
							                     .FirstOrDefault(e => e.HasValue) ??
											 partnerSettingGenericGlobal.Select(e => e.SignatureAlgorithm)
												 .FirstOrDefault(e => e.HasValue);

						if (signatureAlgorithm != null)
						{
							switch (signatureAlgorithm.Value)
							{
								case MessageIntegrityCheckAlgorithm.Sha1:
									signatureAlgorithm = MessageIntegrityCheckAlgorithm.Sha256;
									break;
							}
						}

						encryptionAlgorithm = partnerSettingSpecific.Select(e => e.EncryptionAlgorithm)
							.FirstOrDefault(e => e.HasValue) ??
											  partnerSettingGenericLocal.Select(e => e.EncryptionAlgorithm)
												  .FirstOrDefault(e => e.HasValue) ??
											 partnerSettingGenericGlobal.Select(e => e.EncryptionAlgorithm)
												 .FirstOrDefault(e => e.HasValue);

						// A None padding on the global row is skipped as if unset, while None on
						// an exact or domain row is kept. Signature padding below follows the same
						// rule.
						rsaEncryptionPaddingAlgorithm = partnerSettingSpecific.Select(e => e.EncryptionPaddingAlgorithm)
															  .FirstOrDefault(e => e.HasValue) ??
														  partnerSettingGenericLocal.Select(e => e.EncryptionPaddingAlgorithm)
															  .FirstOrDefault(e => e.HasValue) ??
														  partnerSettingGenericGlobal.Select(e => e.EncryptionPaddingAlgorithm)
															  .FirstOrDefault(e => e.HasValue && e != RsaEncryptionPadding.None);

						rsaSignaturePaddingAlgorithm = partnerSettingSpecific.Select(e => e.SignaturePaddingAlgorithm)
															 .FirstOrDefault(e => e.HasValue) ??
													   partnerSettingGenericLocal.Select(e => e.SignaturePaddingAlgorithm)
														   .FirstOrDefault(e => e.HasValue) ??
													   partnerSettingGenericGlobal.Select(e => e.SignaturePaddingAlgorithm)
														   .FirstOrDefault(e => e.HasValue && e != RsaSignaturePadding.None);

						// Falls back to CheckRecipientCapabilities when no row sets a technology.
						// availableTechnology therefore always has a value, and the .Value calls
						// below cannot throw.
						availableTechnology = partnerSettingSpecific.Select(e => e.PreferredTechnology)
							.FirstOrDefault(t => t.HasValue) ??
											  partnerSettingGenericLocal.Select(e => e.PreferredTechnology)
												  .FirstOrDefault(t => t.HasValue) ??
											 (partnerSettingGenericGlobal.Select(e => e.PreferredTechnology)
								  .FirstOrDefault(t => t.HasValue) ?? CryptographicTechnologyPreference.CheckRecipientCapabilities);

						// Pinned when the first row of any level has AreAlgorithmsPinned true. An
						// empty level or a null flag counts as not pinned, and false on a more
						// specific row does not override true on a broader one.
						algorithmsArePinned =
							partnerSettingSpecific.Select(e => e.AreAlgorithmsPinned).FirstOrDefault() == true ||
							partnerSettingGenericLocal.Select(e => e.AreAlgorithmsPinned).FirstOrDefault() == true ||
							partnerSettingGenericGlobal.Select(e => e.AreAlgorithmsPinned).FirstOrDefault() == true;
					}

					// Both reads start before either is awaited, so they run together. Each
					// returns the shared empty task when the technology excludes it; for example,
					// a Pgp preference skips the certificate read.
					var encryptionCertificateTask = GetActiveEncryptionCertificatesAsync(availableTechnology.Value, address, cancellationToken);
					var encryptionPgpKeyTask = GetActivePgpKeysAsync(availableTechnology.Value, address, KeyOperation.EncryptAndSign, k => false, cancellationToken);
					await Task.WhenAll(encryptionCertificateTask, encryptionPgpKeyTask);
					encryptionCertificates = await encryptionCertificateTask;
					pgpKeys = await encryptionPgpKeyTask;
				}
				finally
				{
					_DatabaseThrottle.Release();
				}


				//Determine technology
				Trace.Verbose("Available technology: {0}; Signature algorithm: {1}; Encryption algorithm: {2}.", availableTechnology, signatureAlgorithm, encryptionAlgorithm);

				// External lookup happens only when neither kind of key is stored; a stored key of
				// either kind suppresses it.
				if (!encryptionCertificates.Any() && !pgpKeys.Any())
				{
					(encryptionCertificates, pgpKeys) = await LookupKeysIfEnabledAsync(address, keyLookupBehaviour, availableTechnology.Value, cancellationToken);
				}
				else
				{
					Trace.Verbose("Encryption keys are present. PGP key: {0}, X509 certificate: {1}", pgpKeys.Any(), encryptionCertificates.Any());
				}

				// Special case for EncryptionOnly combined with EncryptAndSign when exactly one
				// technology has keys (the XOR). If that technology is not supported, both signing
				// and encryption are turned off instead of signing with the other technology.
				// Example: only a PGP key exists and only S/MIME is supported, so the result is
				// disabled.
				if (cryptographicPreference == CryptographicPreference.EncryptionOnly &&
					 (pgpKeys.Any() ^ encryptionCertificates.Any()) &&
					 keyOperation == KeyOperation.EncryptAndSign)
				{
					// There is only one technology available, so use this technology
					if ((encryptionCertificates.Any() && !supportedTechnologies.HasFlag(CryptograhicTechnologies.Smime)) ||
						(pgpKeys.Any() && !supportedTechnologies.HasFlag(CryptograhicTechnologies.Pgp)))
					{
						Trace.Verbose("Recipient {0}: Encryption is available but it does not work with the supported signature method, i.e. a PGP encryption key is available but only S/MIME certificates are available for signatures. Since encryption is deemed more important than signatures, no signing is performed.", address);

						return new RecipientSignatureSettings(address, SigningAndEncryptionDisabled.Default);
					}
				}

				Trace.Verbose("Available technology: {0}", availableTechnology);
				// An explicit None, or a preference for a technology the caller does not support,
				// turns everything off, even when keys of the other kind exist.
				if ((availableTechnology == CryptographicTechnologyPreference.None) ||
					(availableTechnology == CryptographicTechnologyPreference.Pgp && !supportedTechnologies.HasFlag(CryptograhicTechnologies.Pgp)) ||
					(availableTechnology == CryptographicTechnologyPreference.Smime && !supportedTechnologies.HasFlag(CryptograhicTechnologies.Smime)))
				{
					Trace.Verbose("No technology for {0} is available.", address);
					return new RecipientSignatureSettings(address, SigningAndEncryptionDisabled.Default);
				}

				// Always use SMIME if configured
				var smimeTechnology = false;
				// CheckRecipientCapabilities qualifies for both branches. S/MIME is tested first,
				// so stored or found certificates win over PGP keys.
				if ((availableTechnology == CryptographicTechnologyPreference.CheckRecipientCapabilities ||
					availableTechnology == CryptographicTechnologyPreference.Smime) &&
					supportedTechnologies.HasFlag(CryptograhicTechnologies.Smime))
				{
					if (encryptionCertificates.Any())
					{
						Trace.Verbose("SMIME technology is available, signing and encryption.");
						return new RecipientSignatureSettings(address,
							new SMimeSigningAndEncryptionSettings(
								encryptionCertificates, encryptionAlgorithm, signatureAlgorithm,
								rsaEncryptionPaddingAlgorithm, rsaSignaturePaddingAlgorithm, algorithmsArePinned));
					}

					// Without certificates, S/MIME signing is only remembered as possible, so the
					// PGP branch can still offer encryption if a PGP key exists.
					if (keyOperation == KeyOperation.EncryptAndSign)
					{
						Trace.Verbose("SMIME technology is available, signing but no encryption.");
						smimeTechnology = true;
					}
				}

				// Always use PGP if configured
				if ((availableTechnology == CryptographicTechnologyPreference.CheckRecipientCapabilities ||
					availableTechnology == CryptographicTechnologyPreference.Pgp) &&
					supportedTechnologies.HasFlag(CryptograhicTechnologies.Pgp))
				{
					if (pgpKeys.Any())
					{
						Trace.Verbose("PGP technology is available, signing and encryption.");
						// The resolved encryption algorithm passes through
						// EnsurePgpConformEncryptionAlgorithm, which maps the GCM modes to plain
						// AES of the same key size.
						return new RecipientSignatureSettings(address,
							new PgpSigningAndEncryptionSettings(pgpKeys, EnsurePgpConformEncryptionAlgorithm(encryptionAlgorithm),
								signatureAlgorithm, algorithmsArePinned));
					}

					if (keyOperation == KeyOperation.EncryptAndSign)
					{
						// With no PGP key, remembered S/MIME signing takes precedence over PGP
						// signing. Explicit signature settings produce a configured instance;
						// otherwise the shared default is used.
						if (smimeTechnology)
						{
							return new RecipientSignatureSettings(address,
								signatureAlgorithm != null || rsaSignaturePaddingAlgorithm != null ?
									new SMimeSigningAndEncryptionSettings(
										encryptionCertificates, encryptionAlgorithm, signatureAlgorithm,
										rsaEncryptionPaddingAlgorithm, rsaSignaturePaddingAlgorithm, algorithmsArePinned) :
									SMimeSigningAndEncryptionSettings.Default);
						}

						Trace.Verbose("PGP technology is available, signing but no encryption.");
						return new RecipientSignatureSettings(address,
							signatureAlgorithm != null
								? new PgpSigningAndEncryptionSettings(signatureAlgorithm.Value)
								: PgpSigningAndEncryptionSettings.Default);
					}
				}

				// Reached when the PGP branch did not apply, for example with a Smime preference
				// or without PGP support, after S/MIME signing was marked possible.
				if (smimeTechnology)
				{
					return new RecipientSignatureSettings(address,
						signatureAlgorithm != null || rsaSignaturePaddingAlgorithm != null ?
							new SMimeSigningAndEncryptionSettings(
								encryptionCertificates, encryptionAlgorithm, signatureAlgorithm,
								rsaEncryptionPaddingAlgorithm, rsaSignaturePaddingAlgorithm, algorithmsArePinned) :
							SMimeSigningAndEncryptionSettings.Default);
				}

				// Reached when no key applies and the operation is not EncryptAndSign, or when no
				// branch applied at all.
				return new RecipientSignatureSettings(address, SigningAndEncryptionDisabled.Default);
			}
			catch (Exception ex) when (ex is System.Data.SqlClient.SqlException && cancellationToken.IsCancellationRequested)
			{
				// Cancellation is done by closing the database connection -> that results in an SqlException and not in a OperationCanceledException. Translate it correctly.
				throw new OperationCanceledException();
			}
		}

		/// <summary>
		/// Runs the external lookup under a timeout of ExternalKeyLookupTimeout, linked to the
		/// caller's token. A disabled lookup returns empty collections at once. Any cancellation,
		/// whether from the timeout or from the caller, also ends in empty collections instead of
		/// an exception.
		/// </summary>
		private async Task<(IReadOnlyCollection<X509Certificate2> x509Certificates, IReadOnlyCollection<IPgpKey> keys)> LookupKeysIfEnabledAsync(
			EmailAddress address,
			CryptographicKeyLookupBehaviour keyLookupBehaviour,
			CryptographicTechnologyPreference availableTechnology,
			CancellationToken cancellationToken)
		{
			Trace.Verbose("Neither a PGP nor an X509 certificate is present.");
			if (keyLookupBehaviour == CryptographicKeyLookupBehaviour.Disabled)
			{
				Trace.Verbose("Key lookup is disabled.");
				return (EmptyCertificateCollection, EmptyPgpKeyCollection);
			}

			try
			{
				using (var cts = new CancellationTokenSource(ExternalKeyLookupTimeout))
				{
					using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, cancellationToken))
					{
						var result = await LookupKeysAsync(availableTechnology, address, keyLookupBehaviour, linkedCts.Token);

						return result;
					}
				}
			}
			catch (OperationCanceledException)
			{
				Trace.Verbose(
					"Failed to find a cryptographic key for {0} using an external source in a timely manner.",
					address);
				return (EmptyCertificateCollection, EmptyPgpKeyCollection);
			}
		}

		/// <summary>
		/// Maps AesGcm128 to Aes128 and AesGcm256 to Aes256; null and every other value are
		/// returned unchanged.
		/// </summary>
		private static EncryptionAlgorithm? EnsurePgpConformEncryptionAlgorithm(EncryptionAlgorithm? encryptionAlgorithm)
		{
			if (encryptionAlgorithm.HasValue)
			{
				switch (encryptionAlgorithm.Value)
				{
					case EncryptionAlgorithm.AesGcm128:
						return EncryptionAlgorithm.Aes128;
					case EncryptionAlgorithm.AesGcm256:
						return EncryptionAlgorithm.Aes256;
				}
			}

			return encryptionAlgorithm;
		}

		/// <summary>
		/// Imports whatever the lookup service found into the local store with Internet trust, then
		/// reads the active keys back from the store, so the result has the same form as a local
		/// read. Cancellation during FindAsync gives empty collections here. Cancellation during
		/// the read-back propagates to LookupKeysIfEnabledAsync, which also turns it into empty
		/// collections.
		/// </summary>
		private async Task<(IReadOnlyCollection<X509Certificate2> x509Certificates, IReadOnlyCollection<IPgpKey> keys)> LookupKeysAsync(CryptographicTechnologyPreference availableTechnology, EmailAddress address, CryptographicKeyLookupBehaviour keyLookupBehaviour, CancellationToken cancellationToken)
		{
			Trace.Verbose("Looking up a cryptographic key on the Internet");
			try
			{
				ProcessLookupResult(await _CryptographicKeyLookupService.Value.FindAsync(address, keyLookupBehaviour, cancellationToken));
			}
			catch (OperationCanceledException)
			{
				Trace.Verbose("Failed to lookup a cryptographic key within a reasonable time. Giving up.");
				return (EmptyCertificateCollection, EmptyPgpKeyCollection);
			}

			var encryptionCertificateTask = GetActiveEncryptionCertificatesAsync(availableTechnology, address, cancellationToken);
			var encryptionPgpKeyTask = GetActivePgpKeysAsync(availableTechnology, address, KeyOperation.EncryptAndSign, k => false, cancellationToken);
			await Task.WhenAll(encryptionCertificateTask, encryptionPgpKeyTask);
			var encryptionCertificates = await encryptionCertificateTask;
			var pgpKeys = await encryptionPgpKeyTask;
			Trace.Verbose("Found PGP key: {0}, found X509 certificate: {1}", pgpKeys.Any(), encryptionCertificates.Any());

			return (encryptionCertificates, pgpKeys);
		}

		/// <summary>
		/// Sets all four algorithm values for many addresses at once, creating rows where needed.
		/// Rows with AreAlgorithmsPinned true are left as they are and are not replicated. All
		/// changes are saved in one call and then replicated together.
		/// </summary>
		public async Task AddOrUpdateEncryptionPreferencesAsync(IEnumerable<EmailAddress> addresses,
			MessageIntegrityCheckAlgorithm messageIntegrityCheckAlgorithm,
			RsaSignaturePadding signaturePaddingAlgorithm,
			EncryptionAlgorithm encryptionAlgorithm,
			RsaEncryptionPadding encryptionPaddingAlgorithm,
			CancellationToken cancellationToken)
		{
			if (addresses == null) throw new ArgumentNullException(nameof(addresses));
			Enum<MessageIntegrityCheckAlgorithm>.EnsureValueIsDefined(messageIntegrityCheckAlgorithm);
			Enum<EncryptionAlgorithm>.EnsureValueIsDefined(encryptionAlgorithm);

			try
			{
				using (Trace.StartOperation("Updating cryptographic preferences"))
				{
					using (var context = CreateDbContext())
					{
						// We save the changed entries so that the replication can send them out.
						var changedEntriesList = new List<PartnerSetting>();
						foreach (var address in addresses)
						{
							// We need to perform a manual check before we call FindAsync because this does not consider added entries if we're using an addNew partner scenario.
							// (As the result of a CreateAndAdd / Create call)
							var entry =
								context.Partners.Local.FirstOrDefault(p => p.Domain.Equals(address.Domain, StringComparison.OrdinalIgnoreCase) && p.LocalPart.Equals(address.LocalPart, StringComparison.OrdinalIgnoreCase))
								?? await context.Partners.FindAsync(cancellationToken, address.Domain, address.LocalPart);
							// A new row gets the address exactly as passed and leaves
							// AreAlgorithmsPinned unset, so later calls of this method may
							// overwrite it.
							if (entry == null)
							{
								entry = context.Partners.Create();
								entry.Domain = address.Domain;
								entry.LocalPart = address.LocalPart;

								context.Partners.Add(entry);
							}
							else if (entry.AreAlgorithmsPinned ?? false)
							{
								// Disallow changed to manual configured partners
								continue;
							}
							// The padding values are written as passed; only the two algorithm
							// enums were checked for defined values above.
							entry.EncryptionAlgorithm = encryptionAlgorithm;
							entry.SignatureAlgorithm = messageIntegrityCheckAlgorithm;
							entry.EncryptionPaddingAlgorithm = encryptionPaddingAlgorithm;
							entry.SignaturePaddingAlgorithm = signaturePaddingAlgorithm;

							changedEntriesList.Add(entry);

						}
						await context.SaveChangesAsync(cancellationToken);

						// Replicate and raise events outside the transaction scope.
						ReplicatePartnerSettings(changedEntriesList);
					}
				}
			}
			catch (Exception ex) when (ex is System.Data.SqlClient.SqlException && cancellationToken.IsCancellationRequested)
			{
				// Cancellation is done by closing the database connection -> that results in an SqlException and not in a OperationCanceledException. Translate it correctly.
				throw new OperationCanceledException();
			}
		}

		/// <summary>
		/// Imports found certificates and PGP keys separately with Internet trust; an empty
		/// collection of either kind skips its import. Both collections are expected to be
		/// non-null.
		/// </summary>
		private void ProcessLookupResult([NotNull] CryptographicKeyLookupResult result)
		{
			if (result == null) throw new ArgumentNullException(nameof(result));

			if (result.Certificates.Count > 0)
			{
				Trace.Verbose("Importing {0} certificates.", result.Certificates.Count);
				_CertificateService.ImportCertificates(result.Certificates, KeyImportTrust.Internet);
			}

			if (result.PgpKeys.Count > 0)
			{
				Trace.Verbose("Importing {0} PGP keys.", result.PgpKeys.Count);
				_CertificateService.ImportPgpKeys(result.PgpKeys, KeyImportTrust.Internet);
			}
		}

		/// <summary>
		/// Always writes the technology and the pinning flag. The four algorithm values are written
		/// only when areAlgorithmsPinned has a value: with null, the stored algorithms stay but
		/// pinning is cleared. The password is always replaced, so null or empty clears it. The
		/// event is raised inside the update action, before the row is saved.
		/// </summary>
		public Task AddOrUpdatePartnerAsync(EmailAddress address, CryptographicTechnologyPreference? preference, bool? areAlgorithmsPinned, MessageIntegrityCheckAlgorithm? signatureAlgorithm, EncryptionAlgorithm? encryptionAlgorithm, RsaEncryptionPadding? encryptionPaddingAlgorithm, RsaSignaturePadding? signaturePaddingAlgorithm, string symmetricEncryptionPassword = null)
		{
			if (address == null) throw new ArgumentNullException(nameof(address));
			if (preference != null) Enum<CryptographicTechnologyPreference>.EnsureValueIsDefined(preference.Value);

			return UpdateTrustedPartnerAsync(address, entry =>
			{
				entry.PreferredTechnology = preference;
				entry.AreAlgorithmsPinned = areAlgorithmsPinned;
				if (areAlgorithmsPinned.HasValue)
				{
					entry.EncryptionAlgorithm = encryptionAlgorithm;
					entry.SignatureAlgorithm = signatureAlgorithm;
					entry.EncryptionPaddingAlgorithm = encryptionPaddingAlgorithm;
					entry.SignaturePaddingAlgorithm = signaturePaddingAlgorithm;
				}
				entry.SymmetricEncryptionPassword = EncryptSymmetricPassword(symmetricEncryptionPassword);

				RaiseSymmetricPasswordChange(address, entry.SymmetricEncryptionPassword);
			});
		}

		/// <summary>
		/// Shared upsert: finds the row by (domain, local part) or creates it, applies the caller's
		/// changes, saves, and then replicates that single row. The update action runs on the
		/// tracked entity, so anything it sets is part of the save.
		/// </summary>
		protected virtual async Task UpdateTrustedPartnerAsync([NotNull] EmailAddress mailAddress, [NotNull] Action<PartnerSetting> updateAction)
		{
			if (mailAddress == null) throw new ArgumentNullException(nameof(mailAddress));
			if (updateAction == null) throw new ArgumentNullException(nameof(updateAction));

			using (Trace.StartOperation("Updating cryptographic preferences"))
			{
				using (var context = CreateDbContext())
				{
					var entry = await context.Partners.FindAsync(mailAddress.Domain, mailAddress.LocalPart);
					if (entry == null)
					{
						entry = context.Partners.Create();
						entry.Domain = mailAddress.Domain;
						entry.LocalPart = mailAddress.LocalPart;

						context.Partners.Add(entry);
					}

					updateAction(entry);

					await context.SaveChangesAsync();

					// Replicate and raise events outside the transaction scope.
					ReplicatePartnerSettings(entry.AsEnumerable());
				}
			}
		}

		/// <summary>
		/// With includeDomainPassword, rows without a password are excluded in the query, so an
		/// address without its own password falls back to the domain-wide row. Descending order on
		/// LocalPart puts a local part that sorts above '*' first, such as any starting with a
		/// letter or digit. Without the flag only the exact row counts, and a row without a
		/// password returns null.
		/// </summary>
		[NotNull]
		public async Task<string> GetSymmetricPasswordOrNullAsync([NotNull] EmailAddress address, bool includeDomainPassword, CancellationToken cancellationToken)
		{
			if (address == null) throw new ArgumentNullException(nameof(address));

			using (Trace.StartOperation("Retrieving symmetric encryption password for {0}.", address))
			{
				using (var context = CreateDbContext())
				{
					try
					{
						Trace.Verbose("Include domain password: {0}", includeDomainPassword);

						var entry = includeDomainPassword
							? await context.Partners.AsNoTracking()
								.Where(p => p.Domain == address.Domain &&
											(p.LocalPart == address.LocalPart || p.LocalPart == "*") &&
											p.SymmetricEncryptionPassword != null)
								.OrderByDescending(p => p.LocalPart)
								.FirstOrDefaultAsync(cancellationToken)
							: await context.Partners.FindAsync(cancellationToken, address.Domain, address.LocalPart);

						Trace.Verbose("Found a PDF encryption password : {0}", entry != null);

						if (entry != null)

						{
							Trace.Verbose("Found a PDF encryption password.");
							// Decrypts with the current service key; a row whose bytes were
							// protected under an older key throws here.
							return GetDecryptedSymmetricEncryptionPassword(entry);
						}
						Trace.Verbose("Did not find a PDF encryption password.");

						return null;
					}
					catch (Exception ex) when (ex is System.Data.SqlClient.SqlException && cancellationToken.IsCancellationRequested)
					{
						// Cancellation is done by closing the database connection -> that results in an SqlException and not in a OperationCanceledException. Translate it correctly.
						throw new OperationCanceledException();
					}
				}
			}
		}

		/// <summary>
		/// Uses the row's protected bytes; see the byte-array overload for the rules on null and on
		/// an explicit password.
		/// </summary>
		private string GetDecryptedSymmetricEncryptionPassword([NotNull] PartnerSetting entry, string password = null)
		{
			if (entry == null) throw new ArgumentNullException(nameof(entry));

			return GetDecryptedSymmetricEncryptionPassword(entry.SymmetricEncryptionPassword, password);
		}

		/// <summary>
		/// Null bytes mean no password and return null without calling the secure-data service. A
		/// non-null password argument decrypts with that password instead of the current key, as
		/// RepairPartnerPasswords does.
		/// </summary>
		private string GetDecryptedSymmetricEncryptionPassword(byte[] symmetricEncryptionPassword, string password = null)
		{
			return symmetricEncryptionPassword == null
				? null
				: _SecureDataService.UnprotectString(symmetricEncryptionPassword, password);
		}

		/// <summary>
		/// Upserts only the password, and null or empty clears it. The order is save, then
		/// replicate, then raise SymmetricKeyChanged, so listeners see the saved state.
		/// </summary>
		public async Task SetSymmetricEncryptionPasswordAsync([NotNull] EmailAddress address, [CanBeNull] string password, CancellationToken cancellationToken)
		{
			if (address == null) throw new ArgumentNullException(nameof(address));

			using (Trace.StartOperation("Updating cryptographic preferences for {0}", address))
			{
				using (var context = CreateDbContext())
				{
					try
					{
						var entry = await context.Partners.FindAsync(cancellationToken, address.Domain, address.LocalPart);
						if (entry == null)
						{
							Trace.Verbose("Creating new partner");
							entry = context.Partners.Create();
							entry.Domain = address.Domain;
							entry.LocalPart = address.LocalPart;

							context.Partners.Add(entry);
						}
						else
						{
							Trace.Verbose("Updating existing partner");
						}

						Trace.Verbose(password.IsNullOrEmpty() ? "The password is empty." : "The password is not empty.");

						entry.SymmetricEncryptionPassword = EncryptSymmetricPassword(password);
						await context.SaveChangesAsync(cancellationToken);

						// Replicate and raise events outside the transaction scope.
						ReplicatePartnerSettings(entry.AsEnumerable());

						Trace.Verbose("Raising password change event");
						RaiseSymmetricPasswordChange(address, entry.SymmetricEncryptionPassword);
					}
					catch (Exception ex) when (ex is System.Data.SqlClient.SqlException && cancellationToken.IsCancellationRequested)
					{
						// Cancellation is done by closing the database connection -> that results in an SqlException and not in a OperationCanceledException. Translate it correctly.
						throw new OperationCanceledException();
					}
				}
			}
		}

		/// <summary>
		/// Null and empty both store null, so an empty password is never protected and reads back
		/// as null.
		/// </summary>
		[CanBeNull]
		private byte[] EncryptSymmetricPassword([CanBeNull] string password)
		{
			if (!password.IsNotNullOrEmpty())
			{
				return null;
			}

			return _SecureDataService.Protect(password);
		}

		/// <summary>
		/// Moves algorithm choice to the domain level. On every specific row of the domain the
		/// given algorithms are cleared so they inherit, and the domain row ('*') receives the new
		/// values, created if absent. A null argument leaves that algorithm untouched everywhere.
		/// Example: a domain with a null signature algorithm and Aes256 clears EncryptionAlgorithm
		/// on user rows, sets Aes256 on the '*' row and leaves signatures unchanged.
		/// </summary>
		public async Task ResetAlgorithmsAsync(string domain, MessageIntegrityCheckAlgorithm? signatureAlgorithm, EncryptionAlgorithm? encryptionAlgorithm)
		{
			if (domain.IsNullOrEmpty()) throw new ArgumentNullException(nameof(domain));
			if (signatureAlgorithm != null) Enum<MessageIntegrityCheckAlgorithm>.EnsureValueIsDefined(signatureAlgorithm.Value);
			if (encryptionAlgorithm != null) Enum<EncryptionAlgorithm>.EnsureValueIsDefined(encryptionAlgorithm.Value);

			using (Trace.StartOperation("Updating cryptographic preferences"))
			{
				using (var context = CreateDbContext())
				{
					// Tracked query: the rows loaded here are modified in place and written by the
					// single SaveChangesAsync at the end.
					var entries = await context.Partners.Where(a => a.Domain == domain).ToListAsync();

					var setGlobal = false;
					foreach (var entry in entries)
					{
						if (entry.LocalPart != "*")
						{
							if (encryptionAlgorithm.HasValue)
							{
								entry.EncryptionAlgorithm = null;
							}

							if (signatureAlgorithm.HasValue)
							{
								entry.SignatureAlgorithm = null;
							}
						}
						else
						{
							// An existing domain row receives the values, so no new one is created
							// below.
							setGlobal = true;
							if (encryptionAlgorithm.HasValue)
							{
								entry.EncryptionAlgorithm = encryptionAlgorithm;
							}

							if (signatureAlgorithm.HasValue)
							{
								entry.SignatureAlgorithm = signatureAlgorithm;
							}
						}
					}

					// Replicate and raise events outside the transaction scope.
					ReplicatePartnerSettings(entries);

					// Without a domain row one is created with only the given algorithms set, so
					// with both arguments null it holds no algorithm at all.
					if (!setGlobal)
					{
						var entry = context.Partners.Create();
						entry.Domain = domain;
						entry.LocalPart = "*";

						if (encryptionAlgorithm.HasValue)
						{
							entry.EncryptionAlgorithm = encryptionAlgorithm;
						}

						if (signatureAlgorithm.HasValue)
						{
							entry.SignatureAlgorithm = signatureAlgorithm;
						}

						context.Partners.Add(entry);

						ReplicatePartnerSettings(entry.AsEnumerable());
					}

					await context.SaveChangesAsync();
				}
			}
		}

		/// <summary>
		/// Public entry point: removes the domain and replicates the removal to other nodes.
		/// </summary>
		public async Task RemoveDomainAsync(string domain)
		{
			if (domain.IsNullOrEmpty()) throw new ArgumentNullException(nameof(domain));

			await RemoveDomainAsync(domain, true);
		}

		/// <summary>
		/// Deletes every partner row of the domain, both the domain-wide row and all address rows.
		/// It also removes from the ExternalPartners store the certificates of every key whose
		/// address ends in '@' plus the domain. The replicated artefact has a null local part,
		/// which ProcessRemovedPartnerSettings treats as a domain removal.
		/// </summary>
		protected virtual async Task RemoveDomainAsync(string domain, bool replicateChanges)
		{
			if (domain.IsNullOrEmpty()) throw new ArgumentNullException(nameof(domain));
			using (Trace.StartOperation("Updating cryptographic preferences"))
			{
				using (var context = CreateDbContext())
				{
					// Remove settings
					var entries = await context.Partners.Where(a => a.Domain == domain).ToListAsync();
					context.Partners.RemoveRange(entries);

					// Remove certificates
					var keys = await context.Keys.Where(k => k.Address.EndsWith("@" + domain)).ToListAsync();
					// The suffix includes the '@', so keys of a subdomain are not matched: an
					// address at sub.example.com does not end with '@example.com'.
					_CertificateService.RemoveCertificates(keys.Select(k => k.Thumbprint), CertificateStoreLocations.ExternalPartners);

					await context.SaveChangesAsync();

					if (replicateChanges)
					{
						_ReplicationService.Replicate(new PartnerSettingsRemovedReplicationArtefact(domain, null));
					}
				}
			}
		}

		/// <summary>
		/// True when any row, domain-wide or address-specific, exists for exactly this domain.
		/// </summary>
		public async Task<bool> DomainExistsAsync(string domain)
		{
			if (domain.IsNullOrEmpty()) throw new ArgumentNullException(nameof(domain));

			using (Trace.StartOperation("Updating cryptographic preferences"))
			{
				using (var context = CreateDbContext())
				{
					return await context.Partners.AnyAsync(a => a.Domain == domain);
				}
			}
		}

		/// <summary>
		/// True only for a row with exactly this domain and local part; the domain-wide row does
		/// not count for an address.
		/// </summary>
		public async Task<bool> EmailAddressExistsAsync([NotNull] EmailAddress address)
		{
			if (address == null) throw new ArgumentNullException(nameof(address));

			using (Trace.StartOperation("Updating cryptographic preferences"))
			{
				using (var context = CreateDbContext())
				{
					return await context.Partners.AnyAsync(a => a.Domain == address.Domain &&
																a.LocalPart == address.LocalPart);
				}
			}
		}

		/// <summary>
		/// Pages through the per-domain view, optionally filtered by a lowercased substring.
		/// Sorting by domain happens before Skip and Take, so pages follow that order. Each domain
		/// password is decrypted in memory after the query, and a domain's key count only feeds the
		/// has-certificates flag.
		/// </summary>
		public async Task<IEnumerable<PartnerDomainInfo>> GetSettingsForDomainsAsync(
			string domainFilter = "", int? offset = default, int? count = default)
		{
			using (Trace.StartOperation("Get partner settings for domain (Filter: {0}, offset: {1}, count: {2})", domainFilter, offset, count))
			{
				using (var context = CreateDbContext())
				{
					var hasDomainFilter = domainFilter.IsNotNullOrEmpty();
					domainFilter = domainFilter?.ToLower();
					var uniqueDomains = context.PartnersWithDomainTrust.AsNoTracking();

					if (hasDomainFilter)
					{
						uniqueDomains = uniqueDomains.Where(x => x.Domain.Contains(domainFilter));
					}

					uniqueDomains = uniqueDomains.OrderBy(x => x.Domain);

					if (offset.HasValue)
					{
						uniqueDomains = uniqueDomains.Skip(offset.Value);
					}
					if (count.HasValue)
					{
						uniqueDomains = uniqueDomains.Take(count.Value);
					}

					// Decryption runs per row; a password protected under an older key throws here
					// and fails the whole page.
					var infos = (await uniqueDomains.ToListAsync()).Select(x => new PartnerDomainInfo(
						x.Domain, x.UserCount, x.PreferredTechnology, x.AreAlgorithmsPinned, x.SignatureAlgorithm,
						x.SignaturePaddingAlgorithm, x.EncryptionAlgorithm, x.EncryptionPaddingAlgorithm, 
						GetDecryptedSymmetricEncryptionPassword(x.SymmetricEncryptionPassword),
						x.InboundContentFilterSet, x.OutboundContentFilterSet, x.DomainCertificateCount > 0, 
						x.Gravity, x.LevelOfTrust, x.Created, x.IPAddressData, x.IPAddressDataLastModified,
						x.RequiredConnectionSecurity, x.CertificateData,
                        new UrlProtectionSettings
                        {
                            TrustedEmails = x.UrlProtectionTrustedMails,
                            UntrustedEmails = x.UrlProtectionUntrustedMails,
                            LinkTracking = x.IsLinkTrackingEnabled,
                            RewriteUrlsInAttachmentsTrustedMails = x.RewriteUrlsInAttachmentsTrustedMails,
                            RewriteHostnamesTrustedMails = x.RewriteHostnamesTrustedMails,
                            RewriteUrlsInAttachmentsUntrustedMails = x.RewriteUrlsInAttachmentsUntrustedMails,
                            RewriteHostnamesUntrustedMails = x.RewriteHostnamesUntrustedMails
                        }));
					return infos;
				}
			}
		}

		/// <summary>
		/// Reads the global row. If it does not exist, an empty PartnerSetting supplies nulls,
		/// which become CheckRecipientCapabilities, empty filter sets and link tracking off.
		/// </summary>
		public async Task<GlobalPartnerSettings> GetDefaultPartnerSettingsAsync()
		{
			using (Trace.StartOperation("Retrieving default partner settings"))
			{
				using (var context = CreateDbContext())
				{
					var entry = await context.Partners.FindAsync("*", "*") ?? new PartnerSetting();
					return new GlobalPartnerSettings(
						entry.PreferredTechnology ?? CryptographicTechnologyPreference.CheckRecipientCapabilities,
						entry.InboundContentFilterSet ?? string.Empty,
						entry.OutboundContentFilterSet ?? string.Empty,
						new UrlProtectionSettings
						{
							TrustedEmails = entry.UrlProtectionTrustedMails.GetValueOrDefault(),
							UntrustedEmails = entry.UrlProtectionUntrustedMails.GetValueOrDefault(),
							LinkTracking = entry.IsLinkTrackingEnabled ?? false,
							RewriteUrlsInAttachmentsTrustedMails = entry.RewriteUrlsInAttachmentsTrustedMails,
							RewriteUrlsInAttachmentsUntrustedMails = entry.RewriteUrlsInAttachmentsUntrustedMails,
							RewriteHostnamesTrustedMails = entry.RewriteHostnamesTrustedMails,
							RewriteHostnamesUntrustedMails = entry.RewriteHostnamesUntrustedMails
						});
				}
			}
		}

		/// <summary>
		/// Resolves URL protection for trusted or untrusted mail from the exact, domain-wide and
		/// global rows, most specific first. Link tracking comes from the first row that sets it,
		/// defaulting to true. The policy comes from the first row that has one for the requested
		/// kind. Both rewrite flags come from that same row, each defaulting to true, and the
		/// policy defaults to RewriteTrackingLinkOnly.
		/// </summary>
		public async Task<UrlSafeguardPartnerSettings> GetUrlSafeguardConfiguration(EmailAddress address, bool isTrusted, CancellationToken cancellationToken)
		{
			if (address == null) throw new ArgumentNullException(nameof(address));
			await _DatabaseThrottle.WaitAsync(cancellationToken);
			{
				try
				{
					using (Trace.StartOperation("GetUrlSafeguardConfiguration"))
					{
						using (var context = CreateDbContext())
						{

							// Matches (domain, local), (domain, '*') and ('*', '*'). A ('*',
							// local) row is not considered here, unlike in the content filter
							// lookups.
							var query = context.Partners.AsNoTracking().Where(
								p =>
									(p.Domain == address.Domain && (p.LocalPart == address.LocalPart || p.LocalPart == "*"))
									|| (p.Domain == "*" && p.LocalPart == "*")
								);

							// Keeps only rows that set the policy for the requested kind or set
							// link tracking, so a row with only rewrite flags cannot decide the
							// result.
							if (isTrusted == false)
							{
								query = query.Where(p => p.UrlProtectionUntrustedMails != null || p.IsLinkTrackingEnabled != null);
							}
							else
							{
								query = query.Where(p => p.UrlProtectionTrustedMails != null || p.IsLinkTrackingEnabled != null);
							}

							// '*' sorts below letters and digits, so descending domain then local
							// part yields the exact row, then the domain-wide row, then the global
							// row.
							var partners = await query.OrderByDescending(p => p.Domain).ThenByDescending(p => p.LocalPart).Select(e => new
							{
                                IsLinkTrackingEnabled = e.IsLinkTrackingEnabled, 
                                UrlProtectionTrustedMails = e.UrlProtectionTrustedMails, 
                                UrlProtectionUntrustedMails = e.UrlProtectionUntrustedMails, 
                                RewriteUrlsInAttachmentsTrustedMails =e.RewriteUrlsInAttachmentsTrustedMails, 
                                RewriteUrlsInAttachmentsUntrustedMails = e.RewriteUrlsInAttachmentsUntrustedMails, 
                                RewriteHostnamesTrustedMails = e.RewriteHostnamesTrustedMails, 
                                RewriteHostnamesUntrustedMails =e.RewriteHostnamesUntrustedMails
                            }).ToListAsync(cancellationToken);

							// Example: exact row has no tracking value, domain row false, giving
							// false; when no row sets it the result is true.
							var isLinkTrackingEnabled = partners.Select(e => e.IsLinkTrackingEnabled).FirstOrDefault(e=>e.HasValue) ?? true;

							// The policy row may differ from the row that decided link tracking;
							// the rewrite flags are not looked up separately in broader rows.
							var partner = isTrusted ? partners.FirstOrDefault(e => e.UrlProtectionTrustedMails.HasValue) :
								partners.FirstOrDefault(e => e.UrlProtectionUntrustedMails.HasValue);

							var urlProtectionPolicyType = isTrusted ? partner?.UrlProtectionTrustedMails : partner?.UrlProtectionUntrustedMails;
							var rewriteUrlsInAttachments = isTrusted ? partner?.RewriteUrlsInAttachmentsTrustedMails : partner?.RewriteUrlsInAttachmentsUntrustedMails;
							var rewriteHostnames = isTrusted ? partner?.RewriteHostnamesTrustedMails : partner?.RewriteHostnamesUntrustedMails;
							
							return new UrlSafeguardPartnerSettings(urlProtectionPolicyType ?? UrlProtectionType.RewriteTrackingLinkOnly, isLinkTrackingEnabled, rewriteUrlsInAttachments ?? true, rewriteHostnames ?? true);
						}
					}
				}
				catch (Exception ex) when (ex is System.Data.SqlClient.SqlException && cancellationToken.IsCancellationRequested)
				{
					// Cancellation is done by closing the database connection -> that results in an SqlException and not in a OperationCanceledException. Translate it correctly.
					throw new OperationCanceledException();
				}
				finally
				{
					_DatabaseThrottle.Release();
				}
			}
		}

		/// <summary>
		/// Hook that runs before an inbound filter set is stored; it is empty here, and a derived
		/// class can throw from it to reject a value.
		/// </summary>
		protected virtual void ValidateInboundContentFilterSet(string contentFilterSet)
		{ }

		/// <summary>
		/// Upserts the global ('*', '*') row with all values as passed. A null filter set clears
		/// it, and a null urlProtection clears every URL setting instead of keeping the old ones.
		/// </summary>
		public virtual async Task SetDefaultPartnerSettingsAsync(CryptographicTechnologyPreference encryptionPreference, [CanBeNull] string inboundContentFilterSet, [CanBeNull] string outboundContentFilterSet, UrlProtectionSettings urlProtection)
		{
			Enum<CryptographicTechnologyPreference>.EnsureValueIsDefined(encryptionPreference);
			ValidateInboundContentFilterSet(inboundContentFilterSet);

			using (Trace.StartOperation("Updating cryptographic preferences"))
			{
				using (var context = CreateDbContext())
				{
					var entry = await context.Partners.FindAsync("*", "*");
					if (entry == null)
					{
						entry = context.Partners.Create();
						entry.Domain = "*";
						entry.LocalPart = "*";

						context.Partners.Add(entry);
					}

					entry.PreferredTechnology = encryptionPreference;
					entry.InboundContentFilterSet = inboundContentFilterSet;
					entry.OutboundContentFilterSet = outboundContentFilterSet;
					entry.UrlProtectionTrustedMails = urlProtection?.TrustedEmails;
					entry.UrlProtectionUntrustedMails = urlProtection?.UntrustedEmails;
					entry.IsLinkTrackingEnabled = urlProtection?.LinkTracking;
					entry.RewriteUrlsInAttachmentsTrustedMails = urlProtection?.RewriteUrlsInAttachmentsTrustedMails;
					entry.RewriteUrlsInAttachmentsUntrustedMails = urlProtection?.RewriteUrlsInAttachmentsUntrustedMails;
					entry.RewriteHostnamesTrustedMails = urlProtection?.RewriteHostnamesTrustedMails;
					entry.RewriteHostnamesUntrustedMails =urlProtection?.RewriteHostnamesUntrustedMails;
						

					await context.SaveChangesAsync();

					// Replicate and raise events outside the transaction scope.
					ReplicatePartnerSettings(entry.AsEnumerable());
				}
			}
		}

		/// <summary>
		/// Lists the addresses of a domain by joining partner rows with stored keys, so an address
		/// appears if it has settings, keys or both. Both sets are loaded in full, and offset and
		/// count apply in memory after the join. The result is built lazily as the caller
		/// enumerates.
		/// </summary>
		public async Task<IEnumerable<PartnerAddressInfo>> GetSettingsForAddressesAsync(string domain, string filter = null, int? offset = default, int? count = default)
		{
			if (domain.IsNullOrEmpty()) throw new ArgumentNullException(nameof(domain));

			using (Trace.StartOperation("GetSettingsForAddressesAsync"))
			{
				using (var context = CreateDbContext())
				{
					var partnersQuery = context.Partners.AsNoTracking().OrderBy(c => c.LocalPart).Where(a => a.Domain == domain);
					var allKeys = context.Keys.AsNoTracking().OrderBy(c => c.Address).AsQueryable();

					if (filter.IsNotNullOrEmpty())
					{
						// With a filter, only the exact local part is returned, and keys are
						// matched by the text before the '@'.
						partnersQuery = partnersQuery.Where(a => a.LocalPart == filter && a.LocalPart != "*");
						allKeys = allKeys.Where(k => k.Address.EndsWith("@" + domain) && k.Address.Substring(0, k.Address.IndexOf("@")) == filter);
					}
					else
					{
						partnersQuery = partnersQuery.Where(a => a.LocalPart != "*");
						// Without a filter, the domain-wide row and keys stored under '*@' are
						// excluded, so only real addresses are listed.
						allKeys = allKeys.Where(k => k.Address.EndsWith("@" + domain) && !k.Address.StartsWith("*@"));
					}

					var partners = await partnersQuery.ToListAsync();
					// Keys are grouped per parsed address, so each join partner is one address
					// with all its keys.
					var by = (await allKeys.ToListAsync()).GroupBy(k => EmailAddress.Parse(k.Address));
					var result = partners.FullOuterJoin(by, p => EmailAddress.Create(p.LocalPart, p.Domain, false), k => k.Key,
							(partner, key) => new
							{
								partner,
								key
							}).Select(e => CreateAddressInfo(e.partner, e.key));
					if (offset.HasValue)
					{
						result = result.Skip(offset.Value);
					}
					if (count.HasValue)
					{
						result = result.Take(count.Value);
					}
					return result;
				}
			}
		}

		/// <summary>
		/// Builds the info from a settings row, a key group, or both, and throws when both are
		/// null. Without a settings row the address comes from the key group, and every setting is
		/// null.
		/// </summary>
		private PartnerAddressInfo CreateAddressInfo([CanBeNull] PartnerSetting partner, [CanBeNull] IGrouping<EmailAddress, PartnerCryptographicKey> keys)
		{
			if (partner == null && keys == null)
			{
				throw new ArgumentException("At least the partner or the keys parameter must be specified.");
			}

			IEnumerable<PublicMailKeyReference> keyReferences;
			if (partner != null)
			{
				// keys is null for an address that has settings but no stored keys, so the key
				// references are null too.
				keyReferences = keys?.Select(CreateKeyReference);
				return new PartnerAddressInfo(
					EmailAddress.Create(partner.LocalPart, partner.Domain, false), partner.PreferredTechnology,
					GetDecryptedSymmetricEncryptionPassword(partner),
					partner.AreAlgorithmsPinned, partner.SignatureAlgorithm,
					partner.SignaturePaddingAlgorithm, partner.EncryptionAlgorithm,
					partner.EncryptionPaddingAlgorithm, partner.InboundContentFilterSet,
					partner.OutboundContentFilterSet, keyReferences,
                    new UrlProtectionSettings
                    {
                        TrustedEmails = partner.UrlProtectionTrustedMails,
                        UntrustedEmails = partner.UrlProtectionUntrustedMails,
                        LinkTracking = partner.IsLinkTrackingEnabled,
                        RewriteUrlsInAttachmentsTrustedMails = partner.RewriteUrlsInAttachmentsTrustedMails,
                        RewriteUrlsInAttachmentsUntrustedMails = partner.RewriteUrlsInAttachmentsUntrustedMails,
                        RewriteHostnamesTrustedMails = partner.RewriteHostnamesTrustedMails,
                        RewriteHostnamesUntrustedMails = partner.RewriteHostnamesUntrustedMails
                    });
			}
			else
			{
				keyReferences = keys.Select(CreateKeyReference);
				return new PartnerAddressInfo(keys.Key, null, null, null, null, null, null, null, null, null,
					keyReferences, null);
			}
		}

		/// <summary>
		/// Returns the domain-wide row together with every key under the domain. When no such row
		/// exists it returns an info holding only the keys, or, with no keys either, nothing but
		/// the '*' address.
		/// </summary>
		public async Task<PartnerAddressInfo> GetDomainSettingsAsync(string domain)
		{
			using (Trace.StartOperation("Updating cryptographic preferences"))
			{
				if (domain.IsNullOrEmpty()) throw new ArgumentNullException(nameof(domain));

				using (var context = CreateDbContext())
				{
					var partner = await context.Partners.FindAsync(domain, "*");
					// Includes the keys of all addresses in the domain, not only '*@' keys.
					var keys =
						await context.Keys.AsNoTracking().Where(k => k.Address.EndsWith("@" + domain)).ToListAsync();
					if (partner != null)
					{
						return new PartnerAddressInfo(
							new EmailAddress("*", domain), partner.PreferredTechnology,
							GetDecryptedSymmetricEncryptionPassword(partner),
							partner.AreAlgorithmsPinned, partner.SignatureAlgorithm,
							partner.SignaturePaddingAlgorithm, partner.EncryptionAlgorithm,
							partner.EncryptionPaddingAlgorithm, partner.InboundContentFilterSet,
							partner.OutboundContentFilterSet, keys.Select(CreateKeyReference),
                            new UrlProtectionSettings
                            {
                                TrustedEmails = partner.UrlProtectionTrustedMails,
                                UntrustedEmails = partner.UrlProtectionUntrustedMails,
                                LinkTracking = partner.IsLinkTrackingEnabled,
                                RewriteUrlsInAttachmentsTrustedMails = partner.RewriteUrlsInAttachmentsTrustedMails,
                                RewriteUrlsInAttachmentsUntrustedMails = partner.RewriteUrlsInAttachmentsUntrustedMails,
                                RewriteHostnamesTrustedMails = partner.RewriteHostnamesTrustedMails,
                                RewriteHostnamesUntrustedMails = partner.RewriteHostnamesUntrustedMails
                            });

					}
					else if (keys.Any())
					{
						return new PartnerAddressInfo(new EmailAddress("*", domain), null, null, null, null, null, null,
							null, null, null, keys.Select(CreateKeyReference), null);
					}
					else
					{
						return new PartnerAddressInfo(new EmailAddress("*", domain), null, null, null, null, null, null,
							null, null, null, null, null);
					}
				}
			}
		}

		/// <summary>
		/// The most specific non-null inbound filter set wins. Descending domain then local part
		/// orders the candidates as exact row, domain-wide row, wildcard-domain row with the same
		/// local part, then the global row. An empty string found first is returned as null,
		/// without falling back to broader rows.
		/// </summary>
		public async Task<string> GetInboundContentFilterSetOrNullAsync([NotNull] EmailAddress address, CancellationToken cancellationToken)
		{
			if (address == null) throw new ArgumentNullException(nameof(address));

			await _DatabaseThrottle.WaitAsync(cancellationToken);
			try
			{
				using (Trace.StartOperation("GetInboundContentFilterSetOrNullAsync"))
				{
					using (var context = CreateDbContext())
					{
						var result = await context.Partners.AsNoTracking()
							.Where(p => (p.Domain == address.Domain || p.Domain == "*") &&
										(p.LocalPart == address.LocalPart || p.LocalPart == "*") &&
										p.InboundContentFilterSet != null)
							.OrderByDescending(p => p.Domain)
							.ThenByDescending(p => p.LocalPart)
							.Select(e => e.InboundContentFilterSet)
							.FirstOrDefaultAsync(cancellationToken);

						return result.IsNotNullOrEmpty() ? result : null;
					}
				}
			}
			catch (Exception ex) when (ex is System.Data.SqlClient.SqlException && cancellationToken.IsCancellationRequested)
			{
				// Cancellation is done by closing the database connection -> that results in an SqlException and not in a OperationCanceledException. Translate it correctly.
				throw new OperationCanceledException();
			}
			finally
			{
				_DatabaseThrottle.Release();
			}
		}

		/// <summary>
		/// Same resolution as the inbound lookup, applied to the outbound filter set, including its
		/// use of the throttle.
		/// </summary>
		public async Task<string> GetOutboundContentFilterSetOrNullAsync([NotNull] EmailAddress address, CancellationToken cancellationToken)
		{
			if (address == null) throw new ArgumentNullException(nameof(address));
			await _DatabaseThrottle.WaitAsync(cancellationToken);
			{
				try
				{
					using (Trace.StartOperation("GetOutboundContentFilterSetOrNullAsync"))
					{
						using (var context = CreateDbContext())
						{
							var result = await context.Partners.AsNoTracking()
								.Where(p => (p.Domain == address.Domain || p.Domain == "*") &&
											(p.LocalPart == address.LocalPart || p.LocalPart == "*") &&
											p.OutboundContentFilterSet != null)
								.OrderByDescending(p => p.Domain)
								.ThenByDescending(p => p.LocalPart)
								.Select(e => e.OutboundContentFilterSet)
								.FirstOrDefaultAsync(cancellationToken);

							return result.IsNotNullOrEmpty() ? result : null;
						}
					}
				}
				catch (Exception ex) when (ex is System.Data.SqlClient.SqlException && cancellationToken.IsCancellationRequested)
				{
					// Cancellation is done by closing the database connection -> that results in an SqlException and not in a OperationCanceledException. Translate it correctly.
					throw new OperationCanceledException();
				}
				finally
				{
					_DatabaseThrottle.Release();
				}
			}
		}

		/// <summary>
		/// Upserts only the two filter sets, and null clears a set. The inbound one passes
		/// ValidateInboundContentFilterSet before anything is written.
		/// </summary>
		public virtual Task AddOrUpdatePartnerAsync([NotNull] EmailAddress address, [CanBeNull] string inboundContentFilterSet, [CanBeNull] string outboundContentFilterSet)
		{
			if (address == null) throw new ArgumentNullException(nameof(address));

			ValidateInboundContentFilterSet(inboundContentFilterSet);

			return UpdateTrustedPartnerAsync(address, entry =>
			{
				entry.InboundContentFilterSet = inboundContentFilterSet;
				entry.OutboundContentFilterSet = outboundContentFilterSet;
			});
		}

		/// <summary>
		/// Upserts the URL protection of an address. For each kind, the rewrite flags are stored as
		/// null when its policy is RewriteTrackingLinkOnly, with an unset policy compared as its
		/// enum default. GetUrlSafeguardConfiguration then treats those flags as true.
		/// </summary>
		public virtual Task AddOrUpdatePartnerAsync(EmailAddress address, UrlProtectionSettings urlProtection)
		{
			if (address == null)
			{
				throw new ArgumentNullException(nameof(address));
			}

			if (urlProtection == null)
			{
				throw new ArgumentNullException(nameof(urlProtection));
			}

			return UpdateTrustedPartnerAsync(address, entry =>
			{
				entry.UrlProtectionTrustedMails = urlProtection.TrustedEmails;
				entry.UrlProtectionUntrustedMails = urlProtection.UntrustedEmails;
				entry.IsLinkTrackingEnabled = urlProtection.LinkTracking;
				entry.RewriteUrlsInAttachmentsTrustedMails = urlProtection.TrustedEmails.GetValueOrDefault() == UrlProtectionType.RewriteTrackingLinkOnly ? null : urlProtection.RewriteUrlsInAttachmentsTrustedMails;
				entry.RewriteUrlsInAttachmentsUntrustedMails = urlProtection.UntrustedEmails.GetValueOrDefault() == UrlProtectionType.RewriteTrackingLinkOnly ? null : urlProtection.RewriteUrlsInAttachmentsUntrustedMails;
				entry.RewriteHostnamesTrustedMails = urlProtection.TrustedEmails.GetValueOrDefault() == UrlProtectionType.RewriteTrackingLinkOnly ? null : urlProtection.RewriteHostnamesTrustedMails;
				entry.RewriteHostnamesUntrustedMails = urlProtection.UntrustedEmails.GetValueOrDefault() == UrlProtectionType.RewriteTrackingLinkOnly ? null : urlProtection.RewriteHostnamesUntrustedMails;
			});

		}

		#endregion

		#region Database logic

		/// <summary>
		/// Updates a database entry with values that are common for all database keys.
		/// </summary>
		/// <param name="entry">Entry to take the value from.</param>
		/// <param name="databaseKey">Database entry to update.</param>
		protected override void UpdateDatabaseEntry(KeyStatus entry, PartnerCryptographicKey databaseKey)
		{
			// Only KeyType is copied from the status onto the database key.
			databaseKey.KeyType = entry.KeyType;
		}

		/// <summary>
		/// Creates a change set based on the set of updates and deletions that were found.
		/// </summary>
		/// <param name="updates">Recently inserted keys.</param>
		/// <param name="removals">Recently removed keys.</param>
		/// <returns>Creates the object itself.</returns>
		protected override ReplicationArtifact CreateSynchronizationArtifact(IEnumerable<KeyStatus> updates, IEnumerable<KeyIdentifier> removals)
		{
			return new PartnerKeyUpdateReplicationArtefact(updates, removals);
		}

		/// <summary>
		/// Creates the artifact for a key request.
		/// </summary>
		/// <returns>Creates the requested object itself.</returns>
		protected override ReplicationArtifact CreateKeyStoreAlignmentRequestArtifact()
		{
			return new PartnerKeyAlignmentReplicationArtefact(GetKeyStatus());
		}

		/// <summary>
		/// Extracts a key status object from a database key.
		/// </summary>
		/// <param name="key">Key in the database.</param>
		/// <returns>Status corresponding to the database key.</returns>
		protected override KeyStatus CreateKeyStatus(PartnerCryptographicKey key)
		{
			// The stored address text is parsed back into an address and paired with the
			// thumbprint and key type.
			return new KeyStatus(new KeyIdentifier(EmailAddress.Parse(key.Address), key.Thumbprint), true, false, key.KeyType);
		}

		/// <summary>
		/// Gets the key store id of this implementation.
		/// </summary>
		protected override KeyStoreId KeyStoreId => KeyStoreId.PartnerKeyStore;

		/// <summary>
		/// Reports no partner key as active. Together with the empty overrides below, these hooks
		/// select no active key, find no address lacking one and replicate no active-key change for
		/// this store.
		/// </summary>
		protected override bool IsActiveKeyForAddress(PartnerCryptographicKey key)
		{
			return false;
		}

		protected override Task SelectActiveKeyForAddressesAsync(IEnumerable<EmailAddress> addressesWithoutActiveKey, KeyOperation keyOperation, PartnerServiceDbContext context)
		{
			return Task.CompletedTask;
		}

		protected override Task<IEnumerable<EmailAddress>> GetAddressesWithoutActiveCertificate(KeyOperation keyOperation, PartnerServiceDbContext context)
		{
			return Task.FromResult(Enumerable.Empty<EmailAddress>());
		}

		protected override void SelectActiveKey(PartnerCryptographicKey newEntry, IEnumerable<PartnerCryptographicKey> existingKeys)
		{
		}

		protected override void ReplicateKeyChange(KeyOperation keyOperation, PartnerCryptographicKey activeKey, KeyType keyType)
		{
		}

		/// <summary>
		/// Creates a key reference from a specified key instance.
		/// </summary>
		/// <param name="key">Key source instance.</param>
		/// <returns>Key reference.</returns>
		protected override PublicMailKeyReference CreateKeyReference([NotNull] PartnerCryptographicKey key)
		{
			if (key == null)
			{
				throw new ArgumentNullException(nameof(key));
			}

			// The reference keeps the thumbprint and key type together with the certificate
			// service.
			return new PublicMailKeyReference(key.Thumbprint, key.KeyType, _CertificateService);
		}

		/// <summary>
		/// Deletes a collection of listed addresses including their keys.
		/// </summary>
		/// <param name="addresses">Addresses to delete.</param>
		public virtual async Task RemoveAddressAsync(IEnumerable<EmailAddress> addresses)
		{
			if (addresses == null) throw new ArgumentNullException(nameof(addresses));

			// A local removal: the removals are replicated and the certificates are deleted from
			// the store.
			await RemoveAddressAsync(addresses, false);
		}

		/// <summary>
		/// Deletes the settings row of each address and collects the distinct thumbprints of their
		/// keys before saving. A local call replicates one removal artefact per address, even for
		/// addresses without a row, and removes the certificates from the ExternalPartners store
		/// after the save. A replication event does neither.
		/// </summary>
		private async Task RemoveAddressAsync([NotNull] IEnumerable<EmailAddress> addresses, bool isReplicationEvent)
		{
			if (addresses == null) throw new ArgumentNullException(nameof(addresses));

			using (Trace.StartOperation("Removing cryptographic keys. Is Replication event: {0}", isReplicationEvent))
			{
				using (var context = CreateDbContext())
				{
					// The addresses are enumerated several times below, and their string forms are
					// used inside the key query, so both are materialized first.
					addresses = addresses.MaterializeIfRequired();
					var addressesToDelete = addresses.Select(e => e.Address).MaterializeIfRequired();

					Trace.Verbose("Removing addresses {0}", string.Join(", ", addressesToDelete));

					foreach (var address in addresses)
					{
						var setting = await context.Partners.FindAsync(address.Domain, address.LocalPart);
						if (setting != null)
						{
							context.Partners.Remove(setting);
						}

						if (!isReplicationEvent)
						{
							_ReplicationService.Replicate(
								new PartnerSettingsRemovedReplicationArtefact(address.Domain, address.LocalPart));
						}
					}

					// Thumbprints are matched on the exact stored address text and read without
					// tracking, before the save.
					var keys =
						await context.Keys.AsNoTracking()
							.Where(k => addressesToDelete.Contains(k.Address))
							.Select(e => e.Thumbprint)
							.Distinct()
							.ToListAsync();

					await context.SaveChangesAsync();

					if (!isReplicationEvent)
					{
						Trace.Verbose("Removing associated keys");
						_CertificateService.RemoveCertificates(keys, CertificateStoreLocations.ExternalPartners);
					}
				}
			}
		}

		/// <summary>
		/// Reads stored certificates only when S/MIME is possible for the technology, that is
		/// CheckRecipientCapabilities or Smime; otherwise it returns the shared completed empty
		/// task.
		/// </summary>
		private Task<IReadOnlyCollection<X509Certificate2>> GetActiveEncryptionCertificatesAsync(CryptographicTechnologyPreference availableTechnology, [NotNull] EmailAddress address, CancellationToken cancellationToken)
		{
			if (availableTechnology == CryptographicTechnologyPreference.CheckRecipientCapabilities ||
				availableTechnology == CryptographicTechnologyPreference.Smime)
			{
				return GetActiveEncryptionCertificatesAsync(address, cancellationToken);
			}

			return EmptyCertificateCollectionTask;
		}

		public Task<IReadOnlyCollection<X509Certificate2>> GetActiveEncryptionCertificatesAsync(EmailAddress address, CancellationToken cancellationToken)
		{
			return GetActiveEncryptionCertificatesAsync(address, cancellationToken, null);
		}

		/// <summary>
		/// Reads the active EncryptAndSign certificates through the base with a disable action that
		/// never matches, plus the optional extra predicate.
		/// </summary>
		protected override Task<IReadOnlyCollection<X509Certificate2>> GetActiveEncryptionCertificatesAsync(
			EmailAddress address, CancellationToken cancellationToken,
			Expression<Func<PartnerCryptographicKey, bool>> predicate = null)
		{
			if (address == null) throw new ArgumentNullException(nameof(address));

			return GetActiveCertificatesAsync(address, KeyOperation.EncryptAndSign, k => false, cancellationToken, predicate);
		}

		/// <summary>
		/// PGP counterpart: reads keys only for CheckRecipientCapabilities or Pgp, otherwise it
		/// returns the shared completed empty task.
		/// </summary>
		private Task<IReadOnlyCollection<IPgpKey>> GetActivePgpKeysAsync(
			CryptographicTechnologyPreference availableTechnology, [NotNull] EmailAddress address,
			KeyOperation keyOperation, Func<PartnerCryptographicKey, bool> disableAction,
			CancellationToken cancellationToken,
			Expression<Func<PartnerCryptographicKey, bool>> predicate = null)
		{
			if (availableTechnology == CryptographicTechnologyPreference.CheckRecipientCapabilities ||
				availableTechnology == CryptographicTechnologyPreference.Pgp)
			{
				return GetActivePgpKeysAsync(address, keyOperation, disableAction, cancellationToken, predicate);
			}

			return EmptyPgpKeyCollectionTask;
		}

		#endregion

	}
}
