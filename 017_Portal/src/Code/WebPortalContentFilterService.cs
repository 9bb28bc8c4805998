/*
 * Resolves which content filter sets apply to a mail's sender and recipient, and keeps the
 * portal's local copy of users, partners, owned domains and default user settings in step with
 * replicated updates. A lookup first checks whether the address's domain is owned. Owned addresses
 * are read from the LocalAddresses table, falling back to the configured default user settings;
 * other addresses are read from the Partners table with '*' wildcard matching. The chosen set
 * names are then resolved against the inherited configuration while holding Lock. Replication
 * handlers registered in the constructor write incoming artefacts into the database or the
 * configuration section and return the ids of every artefact received. A dispatcher callback
 * queues a background job that replicates user and partner summaries and then schedules itself
 * again.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;

using InfiniTec;
using InfiniTec.Collection.Generic;
using InfiniTec.Diagnostics;
using InfiniTec.Threading;

using JetBrains.Annotations;

using Brarebex;
using Brarebex.Configuration;
using Brarebex.Net;
using Brarebex.EvdaDor;
using Brarebex.EvdaDor.Configuration;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Data.Linq;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.IntranetServices;
using Brarebex.EvdaDor.MailValidation;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Security.Cryptography;
using Brarebex.EvdaDor.ServiceConfiguration;
using Brarebex.EvdaDor.UserManagement;

namespace Portal.Code
{
	/// <summary>
	/// Serves content filter lookups from the portal's settings database and configuration section,
	/// and receives the replicated settings that fill them.
	/// </summary>
	internal class WebPortalContentFilterService
		:
			ContentFilterConfiguration,
			IContentFilterService, IOwnedDomainsService, IPartnerSettingsService, IContentFilterConfigurationService
	{
		private readonly WebPortalContentFilterServiceConfigurationSection _Configuration;
		private readonly Lazy<IDatabaseService> _DatabaseService;
		private readonly IReplicationService _ReplicationService;
		private readonly Trace _Trace = new Trace("Portal.Code.WebPortalContentFilterService");
		/// <summary>
		/// Only the first alignment job sees true: the job copies the value and clears it straight
		/// away.
		/// </summary>
		private bool _IsFirstUserAlignment = true;

		/// <summary>
		/// Two configuration managers are taken: `manager` goes to the base class, while
		/// `configurationManager` opens this service's own section. All replication handlers are
		/// wired here, so updates can arrive as soon as construction finishes.
		/// </summary>
		public WebPortalContentFilterService(IConfigurationManager manager, [NotNull] IDiagnosticsService diagnosticsService, IReplicationService replicationService, [NotNull] Lazy<IDatabaseService> databaseService, [NotNull] IConfigurationManager configurationManager)
			: base(manager, replicationService)
		{
			if (diagnosticsService == null)
			{
				throw new ArgumentNullException(nameof(diagnosticsService));
			}

			if (configurationManager == null)
			{
				throw new ArgumentNullException(nameof(configurationManager));
			}

			// Open yields null when the section does not exist yet; Create then adds a fresh
			// section, so later code reads _Configuration without null checks.
			_Configuration = WebPortalContentFilterServiceConfigurationSection.Open(configurationManager) ?? WebPortalContentFilterServiceConfigurationSection.Create(configurationManager);
			_ReplicationService = replicationService;
			_DatabaseService = databaseService ?? throw new ArgumentNullException(nameof(databaseService));

			// SubscribeTo returns the service, so the calls chain; each handler returns artefact
			// ids to acknowledge what it has processed.
			replicationService

				.SubscribeTo<PartnerSettingsUpdatedReplicationArtefact>(ProcessPartnerSettingsUpdates)
				.SubscribeTo<PartnerSettingsRemovedReplicationArtefact>(ProcessPartnerSettingsRemovals)
				.SubscribeTo<DefaultUserSettingsConfigurationReplicationArtefact>(ProcessDefaultUserSettingsUpdates)
				.SubscribeTo<OwnedDomainsReplicationArtifact>(ProcessOwnedDomainsUpdate)
				.SubscribeTo<GatewayRoleUserReplicationArtifact>(ProcessLocalUserUpdates)
				.SubscribeTo<ClearLocalUserReplicationArtifact>(ProcessClearLocalUsers);

			diagnosticsService.RegisterTraceCategory("Content filter service", _Trace);

			// The first alignment runs 10 seconds after start-up; each later run is scheduled by
			// the previous one.
			Dispatcher.RegisterCallback(TimeSpan.FromSeconds(10), AlignUserSettings);
		}

		public async Task<IContentFilterSet> GetConfigurationForAsync([NotNull] EmailAddress sender, EmailAddress recipient = null, CancellationToken cancellationToken = default(CancellationToken))
		{
			if (sender == null)
			{
				throw new ArgumentNullException(nameof(sender));
			}

			using (_Trace.StartOperation("Retrieving content filter configuration for sender '{0}' and recipient '{1}'", sender, recipient))
			{
				using (var context = CreateDbContext())
				{
					var senderContentFilter =
						IsLocalAddress(sender)
							? (await GetContentFilterSetForLocalUserAsync(sender, context))?.OutboundContentFilterSet ?? _Configuration.DefaultUserSettings.OutboundContentFilterSet
							: (await GetContentFilterSetForPartnerAsync(sender, context)).InboundContentFilterSet;

					_Trace.Verbose("Sender content filter set is '{0}'", senderContentFilter);

					// With no recipient, the merged set holds only the sender's filter set.
					if (recipient == null)
					{
						// Lock is held while Configuration.Actions is read and names are resolved;
						// the owned-domain and default-settings handlers take the same lock when
						// they write.
						lock (Lock)
						{
							return new MergedContentFilterSet(new[] { GetContentFilterSetByName(senderContentFilter)}, Configuration.Actions, _Trace);
						}
					}

					var recipientContentFilter =
						IsLocalAddress(recipient)
							? (await GetContentFilterSetForLocalUserAsync(recipient, context))?.InboundContentFilterSet ?? _Configuration.DefaultUserSettings.InboundContentFilterSet
							: (await GetContentFilterSetForPartnerAsync(recipient, context)).OutboundContentFilterSet;

					_Trace.Verbose("Recipient content filter set is '{0}'", recipientContentFilter);

					lock (Lock)
					{
						return new MergedContentFilterSet(new[] { GetContentFilterSetByName(senderContentFilter), GetContentFilterSetByName(recipientContentFilter)}, Configuration.Actions, _Trace);
					}
				}
			}
		}

		/// <summary>
		/// Synchronous twin of GetConfigurationForAsync; the condition is written negated, but each
		/// address type gets the same set as in the async version.
		/// </summary>
		public IContentFilterSet GetConfigurationFor([NotNull] EmailAddress sender, [CanBeNull] EmailAddress recipient = null)
		{
			if (sender == null)
			{
				throw new ArgumentNullException(nameof(sender));
			}

			using (_Trace.StartOperation("Retrieving content filter configuration for sender '{0}' and recipient '{1}'", sender, recipient))
			{
				using (var context = CreateDbContext())
				{
					var senderContentFilter =
						!IsLocalAddress(sender)
							? GetContentFilterSetForPartner(sender, context).InboundContentFilterSet
							: GetContentFilterSetForLocalUser(sender,context)?.OutboundContentFilterSet ?? _Configuration.DefaultUserSettings.OutboundContentFilterSet;

					_Trace.Verbose("Sender content filter set is '{0}'", senderContentFilter);

					if (recipient == null)
					{
						lock (Lock)
						{
							return new MergedContentFilterSet(new[] { GetContentFilterSetByName(senderContentFilter) }, Configuration.Actions, _Trace);
						}
					}

					var recipientContentFilter =
						!IsLocalAddress(recipient)
							? GetContentFilterSetForPartner(recipient, context).OutboundContentFilterSet
							: GetContentFilterSetForLocalUser(recipient,context)?.InboundContentFilterSet ?? _Configuration.DefaultUserSettings.InboundContentFilterSet;

					_Trace.Verbose("Recipient content filter set is '{0}'", recipientContentFilter);

					lock (Lock)
					{
						return new MergedContentFilterSet(new[] { GetContentFilterSetByName(senderContentFilter), GetContentFilterSetByName(recipientContentFilter) }, Configuration.Actions, _Trace);
					}
				}
			}
		}

		/// <summary>
		/// Always throws, so callers of IContentFilterService must not rely on prefixes from this
		/// implementation.
		/// </summary>
		public string GetPrefixFor(MailDirection mailDirection)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Builds a new case-insensitive set on every call from the current owned domains, so
		/// results reflect the latest replicated list.
		/// </summary>
		public ISet<string> GetOwnedDomains()
		{
			return _Configuration.OwnedDomains.Select(e=>e.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Nothing to do; all setup happens in the constructor.
		/// </summary>
		public void Initialize()
		{
		}

		/// <summary>
		/// Raised by ProcessOwnedDomainsUpdate after the owned domain list is replaced.
		/// </summary>
		public event EventHandler<OwnedDomainsChangedEventArgs> OwnedDomainsChanged;

		/// <summary>
		/// Only the domain part is compared, case-insensitively through the set's comparer.
		/// </summary>
		public bool Contains(EmailAddress mailAddress)
		{
			return GetOwnedDomains().Contains(mailAddress.Domain);
		}

		public bool Contains([NotNull] string addressOrDomain)
		{
			if (addressOrDomain == null)
			{
				throw new ArgumentNullException(nameof(addressOrDomain));
			}

			if (addressOrDomain.IndexOf("@", StringComparison.Ordinal) != -1)
			{
				addressOrDomain = addressOrDomain.Substring(addressOrDomain.LastIndexOf("@", StringComparison.Ordinal) + 1);
				addressOrDomain = addressOrDomain.TrimEnd(' ', '>');
			}

			return GetOwnedDomains().Contains(addressOrDomain);
		}

		/// <summary>
		/// Reports that no DKIM configuration exists for any domain.
		/// </summary>
		public bool TryGetDkimConfiguration(string domain, out DkimConfigurationElement configuration)
		{
			configuration = null;
			return false;
		}

		/// <summary>
		/// Raised once for each removal artefact, with a null local part when a whole domain was
		/// removed.
		/// </summary>
		public event EventHandler<PartnerSettingsEventArgs> PartnerRemoved;

		/// <summary>
		/// Raised only for updates that name an address, and only after the batch has been saved.
		/// </summary>
		public event EventHandler<PartnerPasswordChangedEventArgs> PartnerAddedOrUpdated;

		/// <summary>
		/// Queues the work with the ASP.NET hosting environment, so the cancellation token signals
		/// application shutdown. The job sends two summaries for the receiver to compare against:
		/// the local users, and a hash for each partner.
		/// </summary>
		private void AlignUserSettings()
		{
			HostingEnvironment.QueueBackgroundWorkItem(cancellation =>
			{
				var fullAlignment = _IsFirstUserAlignment;
				_IsFirstUserAlignment = false;

				try
				{
					using (var dbContext = CreateDbContext())
					{
						// AsEnumerable pulls the rows into memory so that EmailAddress.Parse and
						// the grouping run outside the database query. Only the first row of each
						// user supplies the filter sets; AddOrUpdateUser writes the same sets to
						// every address of a user.
						var localUsers = dbContext.LocalAddresses.AsNoTracking().AsEnumerable().GroupBy(s => s.Username, s => new { Address = EmailAddress.Parse(s.MailAddress), OutboundContentFilterSet = s.OutboundContentFilterSet, InboundContentFilterSet = s.InboundContentFilterSet })
							.Select(s => UserAlignmentInfo.Create(s.Key, s.Select(e => e.Address), s.First().OutboundContentFilterSet, s.First().InboundContentFilterSet));

						// Returning early still passes through finally, so the next run is
						// scheduled even after a cancelled run.
						if (cancellation.IsCancellationRequested)
						{
							return;
						}

						// Each partner is summarised by a CRC64 of its inbound name concatenated
						// with its outbound name. Example: "Strict" and "Default" hash
						// "StrictDefault"; a null name contributes an empty string.
						var partnerStatuses = dbContext.Partners.AsNoTracking().AsEnumerable().Select(p => new PartnerStatus(EmailAddress.Create(p.LocalPart, p.Domain, false), Crc64.Compute(p.InboundContentFilterSet + p.OutboundContentFilterSet)));

						_ReplicationService.Replicate(new UserAlignmentReplicationArtefact(localUsers));

						if (cancellation.IsCancellationRequested)
						{
							return;
						}

						// ContentFilterSetOnly tells the receiver that the partner hashes cover
						// only the filter set names.
						_ReplicationService.Replicate(new PartnerSettingsAlignmentReplicationArtefact(partnerStatuses, PartnerSettingsHashCoverage.ContentFilterSetOnly));
					}
				}
				catch (ThreadAbortException)
				{
				}
				catch (Exception e)
				{
					// Failures are logged as warnings with event id 8820 and do not stop the
					// schedule.
					_Trace.ExceptionAsWarning(8820, e, "An attempt to synchronize the user settings with the Intranet role failed. Another attempt will be executed soon. Error: {0}", e.Message);
				}
				finally
				{
					// Sits in finally so that every run, whether it succeeds, is cancelled or
					// fails, schedules the next one two hours later.
					Dispatcher.RegisterCallback(TimeSpan.FromHours(2), AlignUserSettings);
				}
			});
		}

		/// <summary>
		/// Deletes every local address row whatever the artefacts contain, then acknowledges all of
		/// them.
		/// </summary>
		private IEnumerable<Guid> ProcessClearLocalUsers(ReplicationData<ClearLocalUserReplicationArtifact> data)
		{
			using (var context = CreateDbContext())
			{
				context.LocalAddresses.RemoveRange(context.LocalAddresses);
				context.SaveChanges();

				return data.Artefacts.Select(e => e.Id);
			}
		}

		/// <summary>
		/// Applies user changes in one save. Entries without a user name are dropped.
		/// </summary>
		private IEnumerable<Guid> ProcessLocalUserUpdates(ReplicationData<GatewayRoleUserReplicationArtifact> data)
		{
			using (var context = CreateDbContext())
			{
				// Reversing before de-duplicating by user name is meant to keep the newest
				// artefact per user. Example: [Set alice, Remove alice] becomes [Remove alice, Set
				// alice], so alice is removed.
				foreach (var record in data.Artefacts
					.Where(e => e.Artifact.UserName != null)
					.Reverse()
					.Distinct(e => e.Artifact.UserName, StringComparer.OrdinalIgnoreCase))
				{
					var user = record.Artifact;
					switch (user.UpdateType)
					{
						case Brarebex.EvdaDor.UserManagement.UpdateType.Set:
							AddOrUpdateUser(user, context);
							break;
						case Brarebex.EvdaDor.UserManagement.UpdateType.Remove:
							RemoveUser(user, context);
							break;
						// Update types other than Set and Remove are skipped, but their ids are
						// still returned below and so acknowledged.
						default:
							continue;
					}
				}
				context.SaveChanges();

				return data.Artefacts.Select(e => e.Id);
			}
		}

		/// <summary>
		/// Removes every address row stored under the user name.
		/// </summary>
		private static void RemoveUser(GatewayRoleUserReplicationArtifact user, SettingsDbContext context)
		{
			var local = context.LocalAddresses.Where(u => u.Username == user.UserName);
			context.LocalAddresses.RemoveRange(local);
		}

		/// <summary>
		/// Reconciles a user's stored address rows with the addresses in the artefact through a
		/// full outer join on the parsed address. Example: the database holds a@x and b@x, and the
		/// artefact lists b@x and c@x. The join then deletes a@x, updates the filter sets of b@x
		/// and creates c@x.
		/// </summary>
		private static void AddOrUpdateUser(GatewayRoleUserReplicationArtifact user, SettingsDbContext context)
		{
			var fullOuterJoin = context.LocalAddresses.Where(u => u.Username == user.UserName).FullOuterJoin(user.EmailAddresses, e => EmailAddress.Parse(e.MailAddress), e => e, (l, r) => new { Store = r, Database = l}
				);
			foreach (var item in fullOuterJoin)
			{
				if (item.Database != null && item.Store == null)
				{
					// delete
					context.LocalAddresses.Remove(item.Database);
				}
				else if (item.Database != null && item.Store != null)
				{
					// edit
					item.Database.OutboundContentFilterSet = user.OutboundContentFilterSet;
					item.Database.InboundContentFilterSet = user.InboundContentFilterSet;
				}
				else if (item.Database == null && item.Store != null)
				{
					// create
					var newAddress = context.LocalAddresses.Create();
					context.LocalAddresses.Add(newAddress);
					newAddress.Username = user.UserName;
					// Stores the address string that lookups later compare exactly against
					// EmailAddress.Address.
					newAddress.MailAddress = item.Store.Address;
					newAddress.OutboundContentFilterSet = user.OutboundContentFilterSet;
					newAddress.InboundContentFilterSet = user.InboundContentFilterSet;
				}
			}
		}

		/// <summary>
		/// Only the last artefact in the batch matters: its list replaces the owned domains
		/// completely, and only domain names are kept.
		/// </summary>
		private IEnumerable<Guid> ProcessOwnedDomainsUpdate(ReplicationData<OwnedDomainsReplicationArtifact> data)
		{
			lock (Lock)
			{
				var configuration = data.Artefacts.Last().Artifact.OwnedDomains;
				_Configuration.OwnedDomains.Clear();
				_Configuration.OwnedDomains.AddRange(configuration.Select(d => new OwnedDomainElement(d.Name,null,null)));

				// Removed is raised, then Added, to signal a full replacement. Both are raised
				// while Lock is held, so subscribers run inside the lock.
				OwnedDomainsChanged.Raise(this, new OwnedDomainsChangedEventArgs(OwnedDomainChangeTypes.Removed));
				OwnedDomainsChanged.Raise(this, new OwnedDomainsChangedEventArgs(OwnedDomainChangeTypes.Added));

				return data.Artefacts.Select(e=>e.Id);
			}
		}

		/// <summary>
		/// Last artefact wins; its set references are cast to the web service reference type that
		/// the configuration section stores.
		/// </summary>
		private IEnumerable<Guid> ProcessDefaultUserSettingsUpdates(ReplicationData<DefaultUserSettingsConfigurationReplicationArtefact> data)
		{
			lock (Lock)
			{
				var configuration = data.Artefacts.Last().Artifact;
				_Configuration.DefaultUserSettings.OutboundContentFilterSet = (Brarebex.EvdaDor.WebServices.ContentFilterSetReference)configuration.OutboundContentFilterSet;
				_Configuration.DefaultUserSettings.InboundContentFilterSet = (Brarebex.EvdaDor.WebServices.ContentFilterSetReference)configuration.InboundContentFilterSet;

				return data.Artefacts.Select(e => e.Id);
			}
		}

		/// <summary>
		/// An artefact with a local part removes one partner row, looked up by key in the order
		/// domain, local part. An artefact without one removes every row for the domain, including
		/// its '*' row. The event is raised for each artefact before the batch is saved.
		/// </summary>
		private IEnumerable<Guid> ProcessPartnerSettingsRemovals(ReplicationData<PartnerSettingsRemovedReplicationArtefact> data)
		{
			using (var context = CreateDbContext())
			{
				foreach (var removed in data.Artefacts)
				{
					var artefact = removed.Artifact;
					if (artefact.LocalPart != null)
					{
						var partner = context.Partners.Find(artefact.Domain, artefact.LocalPart);
						if (partner != null)
						{
							context.Partners.Remove(partner);
						}
					}
					else
					{
						var partners = context.Partners.Where(p => p.Domain == artefact.Domain);
						context.Partners.RemoveRange(partners);
					}

					PartnerRemoved.Raise(this, new PartnerSettingsEventArgs(artefact.Domain, artefact.LocalPart));
				}

				context.SaveChanges();
			}

			return data.Artefacts.Select(e=>e.Id);
		}

		/// <summary>
		/// Reverse and Distinct by address keep the newest artefact per address. A null address
		/// stands for the global "*@*" partner entry.
		/// </summary>
		private IEnumerable<Guid> ProcessPartnerSettingsUpdates(ReplicationData<PartnerSettingsUpdatedReplicationArtefact> data)
		{
			using (var context = CreateDbContext())
			{
				var sendApplicationMessages = new List<PartnerPasswordChangedEventArgs>();
				foreach (var added in data.Artefacts.Reverse().Distinct(e => e.Artifact.EmailAddress))
				{
					var artifact = added.Artifact;
					var address = artifact.EmailAddress ?? EmailAddress.Create("*", "*", false);
					// Searches rows already tracked in this batch case-insensitively before Find,
					// so two addresses differing only in case reuse one new row instead of adding
					// a second with an almost equal key.
					var partner = context.Partners.Local
						.FirstOrDefault(e => e.Domain.Equals(address.Domain ?? "*", StringComparison.OrdinalIgnoreCase) && e.LocalPart.Equals(address.LocalPart ?? "*", StringComparison.OrdinalIgnoreCase))
						?? context.Partners.Find(address.Domain ?? "*", address.LocalPart ?? "*");
					if (partner == null)
					{
						partner = context.Partners.Create();
						partner.Domain = address.Domain ?? "*";
						partner.LocalPart = address.LocalPart ?? "*";
						context.Partners.Add(partner);
					}

					partner.InboundContentFilterSet = artifact.InboundContentFilterSet;
					partner.OutboundContentFilterSet = artifact.OutboundContentFilterSet;

					// Password change notifications are collected and raised only after the save,
					// so subscribers see stored data.
					if (artifact.EmailAddress != null)
					{
						sendApplicationMessages.Add(new PartnerPasswordChangedEventArgs(artifact.EmailAddress.Domain, artifact.EmailAddress.LocalPart, artifact.SymmetricEncryptionPasswordEncrypted));
					}
				}

				context.SaveChangesClientWins();

				foreach (var message in sendApplicationMessages)
				{
					PartnerAddedOrUpdated.Raise(this, message);
				}
			}

			return data.Artefacts.Select(e=>e.Id);
		}

		private SettingsDbContext CreateDbContext()
		{
			return _DatabaseService.Value.CreateDbContext<SettingsDbContext>();
		}

		private static async Task<PartnerSetting> GetContentFilterSetForPartnerAsync([NotNull] EmailAddress address, SettingsDbContext context)
		{
			var partners = await QueryPartners(address, context).ToListAsync();
			return new PartnerSetting
			{
				Domain = address.Domain,
				LocalPart = address.LocalPart,
				InboundContentFilterSet = partners.Select(x => x.InboundContentFilterSet).NotNull().FirstOrDefault(),
				OutboundContentFilterSet = partners.Select(x => x.OutboundContentFilterSet).NotNull().FirstOrDefault()
			};
		}

		/// <summary>
		/// Exact match on the stored address string; a null result makes the caller use the default
		/// user settings.
		/// </summary>
		private static Task<LocalAddressSetting> GetContentFilterSetForLocalUserAsync([NotNull] EmailAddress address, SettingsDbContext context)
		{
			return context.LocalAddresses.AsNoTracking().FirstOrDefaultAsync(a => a.MailAddress == address.Address);
		}

		/// <summary>
		/// Synchronous twin of GetContentFilterSetForPartnerAsync, with the same first-non-null
		/// precedence.
		/// </summary>
		private static PartnerSetting GetContentFilterSetForPartner([NotNull] EmailAddress address, SettingsDbContext context)
		{
			var partners = QueryPartners(address,context).ToList();
			return new PartnerSetting
			{
				Domain = address.Domain,
				LocalPart = address.LocalPart,
				InboundContentFilterSet = partners.Select(x => x.InboundContentFilterSet).NotNull().FirstOrDefault(),
				OutboundContentFilterSet = partners.Select(x => x.OutboundContentFilterSet).NotNull().FirstOrDefault()
			};
		}

		/// <summary>
		/// Synchronous twin of GetContentFilterSetForLocalUserAsync.
		/// </summary>
		private static LocalAddressSetting GetContentFilterSetForLocalUser([NotNull] EmailAddress address, SettingsDbContext context)
		{
			return context.LocalAddresses.AsNoTracking().FirstOrDefault(a => a.MailAddress == address.Address);
		}

		/// <summary>
		/// Collects all partner entries whose domain and local part match the address
		/// either exactly or by the wildcard '*', ordered descending by domain and then
		/// by local part.
		/// </summary>
		private static IOrderedQueryable<PartnerSetting> QueryPartners([NotNull] EmailAddress address, SettingsDbContext context)
		{
			return context.Partners.AsNoTracking().Where(p => (p.Domain == address.Domain || p.Domain == "*") && (p.LocalPart == address.LocalPart || p.LocalPart == "*")).OrderByDescending(p => p.Domain).ThenByDescending(p => p.LocalPart);
		}

		/// <summary>
		/// Reads the owned domains directly instead of building a set, comparing
		/// case-insensitively.
		/// </summary>
		private bool IsLocalAddress([NotNull] EmailAddress address)
		{
			if (address == null)
			{
				throw new ArgumentNullException(nameof(address));
			}

			return _Configuration.OwnedDomains.Any(d => d.Name.Equals(address.Domain, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// A null or empty name, or a name that no configured set has, resolves to
		/// ContentFilterSetConfigurationElement.Any. A found set is returned through Export. Names
		/// are matched case-sensitively.
		/// </summary>
		private ContentFilterSetConfigurationElement GetContentFilterSetByName(String filterSetName)
		{
			if (filterSetName.IsNullOrEmpty())
				return ContentFilterSetConfigurationElement.Any;

			lock (Lock)
			{
				ContentFilterSetConfigurationElement result = Configuration.ContentFilters.FirstOrDefault(c => c.Name.Equals(filterSetName));
				return result == null ? ContentFilterSetConfigurationElement.Any : (ContentFilterSetConfigurationElement)result.Export();
			}
		}

		/// <summary>
		/// Returns the first SMTP action whose name equals the given one exactly, or null.
		/// </summary>
		private SmtpContentFilterActionConfigurationElement GetSmtpContentFilterActionByName(String actionName)
		{
			lock (Lock)
			{
				return Configuration.Actions.SmtpContentFilterActions.FirstOrDefault(x => String.Equals(x.Name, actionName));
			}
		}

		/// <summary>
		/// Same lookup over the web portal actions.
		/// </summary>
		private WebPortalContentFilterActionConfigurationElement GetWebPortalContentFilterActionByName(String actionName)
		{
			lock (Lock)
			{
				return Configuration.Actions.WebPortalContentFilterActions.FirstOrDefault(x => String.Equals(x.Name, actionName));
			}
		}

		/// <summary>
		/// Sender-only form of GetConfigurationForAsync, returning the resolved set without
		/// merging.
		/// </summary>
		public async Task<ContentFilterSetConfigurationElement> GetConfigurationForSenderAsync(EmailAddress address)
		{
			using (_Trace.StartOperation("Retrieving content filter configuration for sender '{0}'", address))
			{
				using (var context = CreateDbContext())
				{
					var senderContentFilter =
						IsLocalAddress(address)
							? (await GetContentFilterSetForLocalUserAsync(address, context))?.OutboundContentFilterSet ?? _Configuration.DefaultUserSettings.OutboundContentFilterSet
							: (await GetContentFilterSetForPartnerAsync(address, context)).InboundContentFilterSet;

					_Trace.Verbose("Sender content filter set is '{0}'", senderContentFilter);

					lock (Lock)
					{
						return GetContentFilterSetByName(senderContentFilter);
					}
				}
			}
		}

		/// <summary>
		/// Recipient-only form, using a local user's inbound set or a partner's outbound set.
		/// </summary>
		public async Task<ContentFilterSetConfigurationElement> GetConfigurationForRecipientAsync(EmailAddress address)
		{
			using (_Trace.StartOperation("Retrieving content filter configuration for recipient '{0}'", address))
			{
				using (var context = CreateDbContext())
				{
					var recipientContentFilter =
						IsLocalAddress(address)
							? (await GetContentFilterSetForLocalUserAsync(address, context))?.InboundContentFilterSet ?? _Configuration.DefaultUserSettings.InboundContentFilterSet
							: (await GetContentFilterSetForPartnerAsync(address, context)).OutboundContentFilterSet;

					_Trace.Verbose("Recipient content filter set is '{0}'", recipientContentFilter);

					lock (Lock)
					{
						return GetContentFilterSetByName(recipientContentFilter);
					}
				}
			}
		}

		/// <summary>
		/// Both sequences are lazy and are only wrapped in a completed task, so the lookups, and
		/// the Lock they take, run when the caller enumerates the result.
		/// </summary>
		public Task<IEnumerable<ContentFilterActionConfigurationElement>> GetContentFilterActionsAsync([NotNull] ContentFilterSetConfigurationElement contentFilterSet)
		{
			if (contentFilterSet == null)
			{
				throw new ArgumentNullException(nameof(contentFilterSet));
			}
			
			// Each distinct trusted or untrusted action name is resolved once; names with no
			// configured action are dropped.
			IEnumerable<SmtpContentFilterActionConfigurationElement> smtpActions = contentFilterSet
				.FilterEntries
				.SelectMany(x => new[] { x.ActionOnTrustedMails, x.ActionOnUntrustedMails })
				.Distinct()
				.Select(GetSmtpContentFilterActionByName)
				.NotNull();

			// An explicit web portal action wins. Otherwise the fallback decides: Block yields
			// null and is dropped, and the other two convert the referenced SMTP action. Example:
			// an empty web portal action with DecideByActionForUntrustedMails and untrusted action
			// "Quarantine" converts the SMTP action "Quarantine". Duplicates by name keep the
			// first.
			IEnumerable<WebPortalContentFilterActionConfigurationElement> webPortalActions = contentFilterSet
				.FilterEntries
				.Select(x =>
				{
					if (x.ActionOnWebPortalMails.IsNotNullOrEmpty())
						return GetWebPortalContentFilterActionByName(x.ActionOnWebPortalMails);

					switch (x.ActionOnWebPortalMailsFallback)
					{
						case WebPortalContentFilterActionFallback.Block:
							return null;
						case WebPortalContentFilterActionFallback.DecideByActionForUntrustedMails:
							return GetSmtpContentFilterActionByName(x.ActionOnUntrustedMails).ConvertToWebPortalAction();
						case WebPortalContentFilterActionFallback.DecideByActionForTrustedMails:
							return GetSmtpContentFilterActionByName(x.ActionOnTrustedMails).ConvertToWebPortalAction();
						default:
							// An unknown fallback value throws during enumeration of the result,
							// not when this method is called.
							throw new ArgumentOutOfRangeException();
					}
				})
				.NotNull()
				.GroupBy(x => x.Name)
				.Select(x => x.First());

			return Task.FromResult(smtpActions.Concat<ContentFilterActionConfigurationElement>(webPortalActions));
		}

		/// <summary>
		/// No extra work is done after the base class applies a configuration update.
		/// </summary>
		protected override void PostConfigurationUpdate()
		{
		}
	}
}
