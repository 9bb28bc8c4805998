/*
 * Decides which domains count as whitelisted by combining a curated list downloaded over HTTP with
 * manual entries stored per tenant in a database. The constructor subscribes two replication
 * handlers and starts the first download, and every branch of a download attempt schedules the
 * next attempt through Dispatcher. The replication handlers write settings and manual entries to
 * the database and patch the in-memory caches. The lookup path reads the curated flag and the
 * manual entries for tenant 0, loading each into a ConcurrentDictionary on first use. Domains are
 * compared case-insensitively in their IdnMapping ASCII form, and a leading "www" label is also
 * tried with that label stripped.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

using InfiniTec.Collection.Generic;
using InfiniTec.Diagnostics;
using InfiniTec.Threading;

using Brarebex;
using Brarebex.Collections.Generic;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Replication;
using Brarebex.Text;
using Brarebex.Threading;

namespace Brarebex.EvdaDor.UrlSafeguard
{
	public class UrlSafeguardWhitelistService : IUrlSafeguardWhitelistService
	{
		/// <summary>
		/// ETag from the last successful download that carried one, sent back as If-None-Match. It
		/// stays null until such a download, is cleared when the header cannot be added, and is
		/// kept when a response has no ETag.
		/// </summary>
		private string WhitelistEtag;
		private const string WhitelistUrl = "https://service.whitelist-provider.example/link/UrlSafeguardWhitelist";

		private readonly Trace _Trace = new Trace("Brarebex.EvdaDor.UrlSafeguard.UrlSafeguardWhitelistService");
		/// <summary>
		/// Held while the curated set is rebuilt; lookups do not take it and lock on
		/// WhitelistDomains instead.
		/// </summary>
		private readonly AsyncLock _WhitelistLock = new AsyncLock();
		private readonly ISet<string> _IgnoredDomainPrefixes = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "www" };
		private readonly IdnMapping _IdnMapping = new IdnMapping();
		private readonly Lazy<Data.IDatabaseService> _DatabaseService;
		private readonly Lazy<HttpClient> _HttpClient;

		/// <summary>
		/// Curated domains in ASCII form. The property is getter-only, so the same instance is
		/// cleared and refilled and can safely serve as the lock object.
		/// </summary>
		private ISet<string> WhitelistDomains { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// key: tenant id, entry: true, if curated whitelist should be used
		/// </summary>
		private readonly ConcurrentDictionary<int, bool> _UseCuratedWhitelistCache = new ConcurrentDictionary<int, bool>();

		/// <summary>
		/// key: tenant id, entry: every domain, which is whitelisted
		/// </summary>
		private readonly ConcurrentDictionary<int, ISet<string>> _LocalWhitelistCache = new ConcurrentDictionary<int, ISet<string>>();

		public UrlSafeguardWhitelistService(IDiagnosticsService diagnosticsService, IReplicationService replicationService, Lazy<Data.IDatabaseService> databaseService)
		{
			_DatabaseService = databaseService;
			_HttpClient = new Lazy<HttpClient>(GetHttpClient);

			diagnosticsService.RegisterTraceCategory("URL Safeguard Whitelist", _Trace);

			replicationService
				.SubscribeTo<UrlSafeguardWhitelistEntityReplicationArtifact>(UpdateWhitelistConfiguration)
				.SubscribeTo<UrlSafeguardWhitelistSettingsReplicationArtifact>(ProcessSettingsUpdate);

			// Runs in the background, so the constructor returns before the curated set is filled;
			// until then lookups find nothing there and fall through to the manual entries.
			Task.Run(DownloadAndParseWhitelistAsync);
		}

		/// <summary>
		/// Groups artifacts by tenant and keeps only the last one per tenant, so a later artifact
		/// in the batch wins: true then false for tenant 3 stores false. Each tenant's settings row
		/// is created if missing, and all changes go to the database in one SaveChanges. Every
		/// artifact ID is returned, including superseded ones.
		/// </summary>
		private IEnumerable<Guid> ProcessSettingsUpdate(ReplicationData<UrlSafeguardWhitelistSettingsReplicationArtifact> data)
		{
			using (UrlSafeguardDbContext context = CreateDbContext())
			{
				foreach ((int tenantId, bool useCuratedWhitelist) in data.Artefacts.GroupBy(e => e.Artifact.TenantId).Select(e => (e.Key, e.Last().Artifact.UseCuratedWhitelist)))
				{
					UrlSafeguardSettings settingsEntity = context.Settings.FirstOrDefault(e => e.TenantId == tenantId);
					if (settingsEntity == null)
					{
						settingsEntity = context.Settings.Create();
						settingsEntity.TenantId = tenantId;
						context.Settings.Add(settingsEntity);
					}

					settingsEntity.UseCuratedWhitelist = useCuratedWhitelist;
					// Overwrites any cached flag with the replicated value.
					_UseCuratedWhitelistCache.AddOrUpdate(tenantId, useCuratedWhitelist, (i, b) => useCuratedWhitelist);
				}
				context.SaveChanges();
			}

			return data.Artefacts.Select(e => e.Id);
		}

		/// <summary>
		/// An iterator: nothing runs until the caller enumerates the result, and each artifact is
		/// handled on its own MoveNext. IDs are yielded even for unknown operations, so dropped
		/// artifacts are still reported back.
		/// </summary>
		private IEnumerable<Guid> UpdateWhitelistConfiguration(ReplicationData<UrlSafeguardWhitelistEntityReplicationArtifact> data)
		{
			using (_Trace.StartOperation("Updating whitelist configuration from replication artifacts"))
			{
				foreach (ArtifactInfo<UrlSafeguardWhitelistEntityReplicationArtifact> artifactInfo in data.Artefacts)
				{
					UrlSafeguardWhitelistEntityReplicationArtifact artifact = artifactInfo.Artifact;
					_Trace.Verbose("Received artifact to '{0}' whitelist entry for domain '{1}' (tenant ID '{2}').", artifact.Operation, artifact.Domain, artifact.TenantId);

					switch (artifact.Operation)
					{
						case UrlSafeguardWhitelistEntityReplicationArtifactOperation.Add:
							_Trace.Verbose("Adding domain '{0}' to whitelist for tenant ID '{1}'.", artifact.Domain, artifact.TenantId);
							AddWhitelistEntryToDatabase(artifact.TenantId, artifact.Domain);
							break;
						case UrlSafeguardWhitelistEntityReplicationArtifactOperation.Remove:
							_Trace.Verbose("Removing domain '{0}' from whitelist for tenant ID '{1}'.", artifact.Domain, artifact.TenantId);
							RemoveWhitelistEntryFromDatabase(artifact.TenantId, artifact.Domain);
							break;
						default:
							_Trace.Verbose("Invalid operation type '{0}'. Artifact will be dropped.", artifact.Operation);
							break;
					}

					yield return artifactInfo.Id;
				}
			}
		}

		private UrlSafeguardDbContext CreateDbContext()
		{
			return _DatabaseService.Value.CreateDbContext<UrlSafeguardDbContext>();
		}

		/// <summary>
		/// Patches the cached set only if it is already loaded for this tenant; otherwise the next
		/// load reads the row from the database. The cache holds the ASCII form, while the row
		/// stores the domain as received. An existing row makes this a no-op, and database errors
		/// are logged as a warning rather than rethrown.
		/// </summary>
		private void AddWhitelistEntryToDatabase(int tenantId, string domain)
		{
			if (_LocalWhitelistCache.TryGetValue(tenantId, out ISet<string> localWhitelist))
			{
				// Same lock that the manual-entry filter takes while reading the set.
				lock (localWhitelist)
				{
					localWhitelist.TryAdd(_IdnMapping.GetAscii(domain));
				}
			}

			using (UrlSafeguardDbContext context = CreateDbContext())
			{
				try
				{
					if (context.UrlSafeguardWhitelistEntries.FirstOrDefault(e => e.Domain == domain && e.TenantId == tenantId) != null)
					{
						// entry already exists. no need to add it again.
						return;
					}

					context.UrlSafeguardWhitelistEntries.Add(new WhitelistEntity
					{
						Domain = domain,
						TenantId = tenantId
					});

					context.SaveChanges();
				}
				catch (Exception e)
				{
					_Trace.ExceptionAsWarning(98236, e, "Adding URL Safeguard whitelist entry for domain '{0}' (tenant ID '{1}') to database failed: {2}", domain, tenantId, e.Message);
				}
			}
		}

		/// <summary>
		/// Same cache patch as the add path. If there is no matching row, it returns without
		/// saving. There is no try/catch here, so database exceptions propagate out of the
		/// enumeration in UpdateWhitelistConfiguration.
		/// </summary>
		private void RemoveWhitelistEntryFromDatabase(int tenantId, string domain)
		{
			if (_LocalWhitelistCache.TryGetValue(tenantId, out ISet<string> localWhitelist))
			{
				lock (localWhitelist)
				{
					localWhitelist.Remove(_IdnMapping.GetAscii(domain));
				}
			}

			using (UrlSafeguardDbContext context = CreateDbContext())
			{
				WhitelistEntity entity = context.UrlSafeguardWhitelistEntries.FirstOrDefault(e => e.Domain == domain && e.TenantId == tenantId);

				if (entity == null)
				{
					return;
				}

				context.UrlSafeguardWhitelistEntries.Remove(entity);
				context.SaveChanges();
			}
		}

		/// <summary>
		/// Overridable delays before the next download: 5 minutes after a failed or throwing
		/// attempt, 1 hour after a 304 or a successful one.
		/// </summary>
		protected virtual TimeSpan RetryDelayAfterFailure { get; } = TimeSpan.FromMinutes(5);
		protected virtual TimeSpan RetryDelayAfterSuccess { get; } = TimeSpan.FromHours(1);

		protected virtual async Task DownloadAndParseWhitelistAsync()
		{
			using (_Trace.StartOperation("Downloading URL Safeguard whitelist from {0}", WhitelistUrl))
			{
				try
				{
					HttpResponseMessage responseMessage;
					using (HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Get, WhitelistUrl))
					{
						// A conditional GET: with a stored ETag, the server can answer 304 instead
						// of resending the list.
						if (WhitelistEtag.IsNotNullOrWhiteSpace())
						{
							_Trace.Verbose("Setting ETag value {0}", WhitelistEtag);
							if (!message.Headers.TryAddWithoutValidation("If-None-Match", WhitelistEtag))
							{
								_Trace.Verbose("ETag value {0} could not be set and will be removed.", WhitelistEtag);
								WhitelistEtag = null;
							}
						}
						responseMessage = await _HttpClient.Value.SendAsync(message);
					}

					// The current set and ETag are left as they are.
					if (responseMessage.StatusCode == HttpStatusCode.NotModified)
					{
						_Trace.Verbose("Whitelist has not been modified, no update necessary.");
						Dispatcher.RegisterCallback(RetryDelayAfterSuccess, async () => await DownloadAndParseWhitelistAsync());
					}
					else if (responseMessage.IsSuccessStatusCode)
					{
						_Trace.Verbose("Whitelist downloaded successfully.");

						IEnumerable<string> parsedDomains;
						using (Stream stream = await responseMessage.Content.ReadAsStreamAsync())
						using (StreamReader streamReader = new StreamReader(stream))
						{
							parsedDomains = streamReader.ReadLines().Execute();
						}

						// Entries are stored in ASCII (punycode) form, so lookups must
						// convert the same way. Blank lines are skipped.
						List<string> asciiDomains = parsedDomains.Where(d => d.IsNotNullOrWhiteSpace()).Select(d => _IdnMapping.GetAscii(d)).ToList();

						// The async lock is awaited before the monitor lock because C# forbids
						// await inside a lock body. Clearing and refilling inside the lock means
						// lookups never see a half-built list. The ASCII conversion happens before
						// the lock so the lock only covers the copy.
						using (await _WhitelistLock.WaitAsync())
						lock (WhitelistDomains)
						{
							WhitelistDomains.Clear();
							foreach (string asciiDomain in asciiDomains)
							{
								// Lines that repeat are stored once.
								WhitelistDomains.TryAdd(asciiDomain);
							}
						}

						_Trace.Verbose("Whitelist now contains {0} domains.", WhitelistDomains.Count);

						// Only the first ETag value is used.
						string etag = responseMessage.Headers.TryGetValues("ETag", out IEnumerable<string> values) ? values.FirstOrDefault() : null;
						if (etag.IsNotNullOrWhiteSpace())
						{
							WhitelistEtag = etag;
							_Trace.Verbose("ETag value updated to {0}", WhitelistEtag);
						}

						_Trace.Verbose("The whitelist will be updated again in {0} hours.", RetryDelayAfterSuccess.TotalHours);
						Dispatcher.RegisterCallback(RetryDelayAfterSuccess, async () => await DownloadAndParseWhitelistAsync());
						parsedDomains = null;
					}
					else
					{
						// Any non-success status other than 304 ends up here and is logged with
						// its numeric code.
						_Trace.Error(34890, "URL Safeguard Whitelist could not be downloaded from {0}.\nServer returned HTTP status code {1}.\nDownload will be retried in {2} minutes.", WhitelistUrl, (int)responseMessage.StatusCode, RetryDelayAfterFailure.TotalMinutes);
						Dispatcher.RegisterCallback(RetryDelayAfterFailure, async () => await DownloadAndParseWhitelistAsync());
					}
				}
				catch (Exception e)
				{
					_Trace.ExceptionAsError(34891, e, "URL Safeguard Whitelist could not be downloaded from {0}: {1}\nDownload will be retried in {2} minutes.", WhitelistUrl, e.Message, RetryDelayAfterFailure.TotalMinutes);

					Dispatcher.RegisterCallback(RetryDelayAfterFailure, async () => await DownloadAndParseWhitelistAsync());
				}
			}
		}

		/// <summary>
		/// Called once, lazily, on the first download; the client is then reused for every later
		/// attempt.
		/// </summary>
		protected virtual HttpClient GetHttpClient()
		{
			return new HttpClient();
		}

		#region IUrlSafeguardWhitelistService implementation

		/// <summary>
		/// True when the lookup returns at least one domain.
		/// </summary>
		public async Task<bool> IsDomainWhitelistedAsync(string domain)
		{
			return (await GetWhitelistedDomainsAsync(domain.AsEnumerable())).Any();
		}

		public Task<IEnumerable<string>> GetWhitelistedDomainsAsync(IEnumerable<string> domains)
		{
			if (domains == null) return Task.FromResult(Enumerable.Empty<string>());
			Lazy<UrlSafeguardDbContext> lazyContext = new Lazy<UrlSafeguardDbContext>(CreateDbContext);
			try
			{
				bool useCuratedWhitelist = IsCuratedWhitelistEnabled(lazyContext);

				ISet<string> originalDomains = domains.ToHashSet(StringComparer.OrdinalIgnoreCase);
				ISet<string> whitelistedDomains = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				ISet<string> domainsToCheckInDb = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				foreach (string domain in originalDomains)
				{
					string domainAscii = _IdnMapping.GetAscii(domain);

					bool isCuratedWhitelisted;
					lock (WhitelistDomains)
					{
						// && binds tighter than ||, so when the curated list is disabled every
						// domain goes on to the manual check.
						isCuratedWhitelisted = useCuratedWhitelist && (WhitelistDomains.Contains(domainAscii) || TryRemoveIgnoredDomainPrefix(domainAscii, out string domainWithoutPrefix) && WhitelistDomains.Contains(domainWithoutPrefix));
					}

					if (isCuratedWhitelisted)
					{
						whitelistedDomains.Add(domain);
					}
					else
					{
						domainsToCheckInDb.Add(domain);
					}
				}

				if (domainsToCheckInDb.Any())
				{
					IEnumerable<string> whitelistedDomainsFromDb = AreDomainsManuallyWhitelisted(domainsToCheckInDb, lazyContext);
					whitelistedDomains.AddRange(whitelistedDomainsFromDb);
				}

				return Task.FromResult<IEnumerable<string>>(whitelistedDomains);
			}
			finally
			{
				if (lazyContext.IsValueCreated)
				{
					lazyContext.Value.Dispose();
				}
			}
		}

		/// <summary>
		/// The update function returns the existing value, so the database is queried only while
		/// key 0 is absent. A missing settings row defaults to true. Under contention
		/// ConcurrentDictionary may call the add factory more than once, and each call goes through
		/// the same Lazy context. Only tenant 0 is read. The result is true when the key is missing
		/// or its value is true.
		/// </summary>
		private bool IsCuratedWhitelistEnabled(Lazy<UrlSafeguardDbContext> lazyContext)
		{
			_UseCuratedWhitelistCache.AddOrUpdate(0, i => lazyContext.Value.Settings
				.AsNoTracking()
				.Where(e => e.TenantId == 0)
				.Select(e => e.UseCuratedWhitelist)
				.DefaultIfEmpty(true)
				.First(), (i, b) => b);

			return !_UseCuratedWhitelistCache.TryGetValue(0, out bool useCuratedWhitelist) || useCuratedWhitelist;
		}

		/// <summary>
		/// Uses the same pattern as the curated flag, loading tenant 0's manual domains once.
		/// ToList runs the query so that GetAscii is applied in memory. The returned filter is lazy
		/// and runs when the caller enumerates it. Each check locks the set because the replication
		/// handlers change it.
		/// </summary>
		private IEnumerable<string> AreDomainsManuallyWhitelisted(IEnumerable<string> domains, Lazy<UrlSafeguardDbContext> lazyContext)
		{
			_LocalWhitelistCache.AddOrUpdate(0, i => lazyContext.Value.UrlSafeguardWhitelistEntries
				.AsNoTracking()
				.Where(x => x.TenantId == 0)
				.Select(x => x.Domain)
				.ToList()
				.Select(x => _IdnMapping.GetAscii(x))
				.ToHashSet(StringComparer.OrdinalIgnoreCase), (_, set) => set);

			// With no cached set there is nothing to match, so the result is empty.
			if (!_LocalWhitelistCache.TryGetValue(0, out ISet<string> localWhitelistCache))
			{
				return Enumerable.Empty<string>();
			}

			return domains.Where(domain =>
			{
				string domainAscii = _IdnMapping.GetAscii(domain);
				lock (localWhitelistCache)
				{
					return localWhitelistCache.Contains(domainAscii) || TryRemoveIgnoredDomainPrefix(domainAscii, out string domainWithoutPrefix) && localWhitelistCache.Contains(domainWithoutPrefix);
				}
			});
		}

		/// <summary>
		/// Checks whether the given domain is prefixed with one of the defined <see cref="_IgnoredDomainPrefixes"/>.
		/// If it is, the prefix will be removed.
		/// </summary>
		/// <param name="domain">The <see cref="string"/> to check whether it is prefixed with an ignored prefix.</param>
		/// <param name="domainWithoutPrefix">The <see cref="string"/> that was in <paramref name="domain"/>, but without the ignored prefix.</param>
		/// <returns><c>true</c> if the string was prefixed and an operation succeeded. <c>false</c> otherwise.</returns>
		private bool TryRemoveIgnoredDomainPrefix(string domain, out string domainWithoutPrefix)
		{
			int indexOfNextDot = domain.IndexOf('.');

			if (indexOfNextDot < 0)
			{
				domainWithoutPrefix = null;
				return false;
			}

			string firstOrDefaultOfNextDot = domain.Substring(0, indexOfNextDot);

			if (domain.Length <= firstOrDefaultOfNextDot.Length + 1)
			{
				domainWithoutPrefix = null;
				return false;
			}

			if (_IgnoredDomainPrefixes.Contains(firstOrDefaultOfNextDot))
			{
				domainWithoutPrefix = domain.Substring(firstOrDefaultOfNextDot.Length + 1);
				return true;
			}

			domainWithoutPrefix = null;
			return false;
		}
		#endregion
	}
}
