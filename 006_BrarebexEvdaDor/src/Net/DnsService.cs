using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ARSoft.Tools.Net;
using InfiniTec.Collection.Generic;
using InfiniTec.Diagnostics;
using JetBrains.Annotations;
using Brarebex.Collections.Generic;
using Brarebex.Configuration;
using Brarebex.Net;
using Brarebex.EvdaDor.Configuration;
using Brarebex.EvdaDor.ServiceConfiguration;

namespace Brarebex.EvdaDor.Net
{
	/// <summary>
	/// Provides DNS query functionality in a shared context.
	/// </summary>
	public abstract class DnsService : IDnsService
	{
		/// <summary>
		/// Status code outside the DNS return code range, cast to DnsStatusCode so callers can tell
		/// an unparsable name apart from a real DNS answer.
		/// </summary>
		private const int InvalidDomainNameStatusCode = 9001;

		[NotNull] private readonly IOwnedDomainsService _OwnedDomainsService;
		[CanBeNull] private readonly IPublicSuffixList _PublicSuffixList;
		[NotNull] private readonly DnsConfigurationSection _Configuration;
		[NotNull] private readonly DnsClient _Internal;
		/// <summary>
		/// Not readonly because UpdateClientForExternalQueries replaces the whole client whenever
		/// the server configuration changes.
		/// </summary>
		[NotNull] private DnsClient _External;
		/// <summary>
		/// Replaced as a whole set on each change notification, so lookups in GetResolver always
		/// see either the old or the new set, never a half-filled one.
		/// </summary>
		[NotNull] private ISet<DomainName> _OwnedDomains;
		private readonly Trace _Trace;

		/// <summary>
		/// Gets or sets a value indicating whether external DNS queries are done with DANE capabilities.
		/// </summary>
		public bool IsDaneEnabled
		{
			get => _Configuration.Dane.IsEnabled;
			// Also updates the live external client, so the change takes effect without rebuilding
			// it.
			protected set
			{
				_Configuration.Dane.IsEnabled = value;
				_External.IsDnsSecEnabled = value;
			}
		}

		/// <inheritdoc />
		/// <summary>
		/// Initializes the <see cref="DnsService" />
		/// </summary>
		/// <param name="configurationManager">The configuration manager that can be used to determine the configured DNS servers.</param>
		/// <param name="ownedDomainsService">The owned domains services that tells if a local host is responsible for queries.</param>
		/// <param name="publicSuffixList">An instance of the Public Suffix List.</param>
		/// <param name="trace">The tracing subsystem that is used to log operations and errors.</param>
		protected DnsService(IConfigurationManager configurationManager, IOwnedDomainsService ownedDomainsService, [CanBeNull] IPublicSuffixList publicSuffixList, Trace trace)
		{
			_OwnedDomainsService = ownedDomainsService;
			_PublicSuffixList = publicSuffixList;
			_Trace = trace;

			// Subscribed before the first UpdateOwnedDomains call, so a change raised during
			// construction still refreshes the set.
			_OwnedDomainsService.OwnedDomainsChanged += (s, e) => UpdateOwnedDomains();

			// Falls back to a newly created section when none is stored yet, so _Configuration is
			// never null.
			_Configuration = DnsConfigurationSection.Open(configurationManager) ?? DnsConfigurationSection.Create(configurationManager);

			// The internal client is never rebuilt; it always uses the default network DNS servers
			// and has DNSSEC off.
			_Internal = new DnsClient(false, _Trace);

			UpdateOwnedDomains();
			// Must run after _Configuration is assigned, because both the server choice and the
			// DNSSEC flag are read from it.
			UpdateClientForExternalQueries();
		}

		private void UpdateOwnedDomains()
		{
			_Trace.Verbose("Updating owned domains.");

			_OwnedDomains = _OwnedDomainsService.GetOwnedDomains()
				.Select(DomainName.Parse)
				.ToHashSet();
		}

		/// <summary>
		/// Builds a new external client from the current configuration, using the configured server
		/// pair only when both servers are set.
		/// </summary>
		private void UpdateClientForExternalQueries()
		{
			using (_Trace.StartOperation("Updating client for external queries"))
			{
				if (_Configuration.Servers.PrimaryServer != null && _Configuration.Servers.SecondaryServer != null)
				{
					_Trace.Verbose("Using servers {0} and {1} for lookups.", _Configuration.Servers.PrimaryServer, _Configuration.Servers.SecondaryServer);

					_External = new DnsClient(IsDaneEnabled, _Trace, _Configuration.Servers.PrimaryServer, _Configuration.Servers.SecondaryServer);
				}
				else
				{
					_Trace.Verbose("Using default network DNS servers for lookups.");

					_External = new DnsClient(IsDaneEnabled, _Trace);
				}
			}
		}

		/// <inheritdoc />
		public DnsServerConfigurationElement DnsServers => (DnsServerConfigurationElement)_Configuration.Servers.Export();

		/// <inheritdoc />
		public virtual void UpdateDnsServerConfiguration(DnsServerConfigurationElement configuration)
		{
			// Skipping the check when both references are equal lets two nulls through, which
			// selects the default network servers; one null with one set server is rejected.
			if (!ReferenceEquals(configuration.PrimaryServer, configuration.SecondaryServer))
			{
				if (configuration.PrimaryServer == null || configuration.SecondaryServer == null)
				{
					throw new ArgumentException("Either both DNS servers need to be null or both are required.");
				}
			}
			
			// Imported only after validation, so an invalid pair never reaches the stored
			// configuration.
			_Configuration.Servers.Import(configuration);

			UpdateClientForExternalQueries();
		}

		/// <inheritdoc />
		public virtual void UpdateDaneQueries(bool isEnabled)
		{
			// Updates the stored setting and the running external client's DNSSEC flag.
			IsDaneEnabled = isEnabled;
		}

		/// <inheritdoc />
		Task<DnsHostNameResult> IDnsService.TryGetHostEntryAsync(string host, CancellationToken cancellationToken, bool disableDnsSec, DnsResolverType resolverType)
		{
			// Auto goes through the public overload, which checks the name and picks the internal
			// or external resolver; the other cases bypass that check.
			switch (resolverType)
			{
				case DnsResolverType.Auto:
					return TryGetHostEntryAsync(host, cancellationToken, disableDnsSec);
				case DnsResolverType.Internal:
					return _Internal.TryGetHostEntryAsync(host, cancellationToken, disableDnsSec);
				case DnsResolverType.External:
					return _External.TryGetHostEntryAsync(host, cancellationToken, disableDnsSec);
				default:
					// Also thrown for undefined numeric values cast to DnsResolverType.
					throw new InvalidEnumArgumentException(nameof(resolverType), (int)resolverType, typeof(DnsResolverType));
			}
		}

		/// <inheritdoc />
		public Task<DnsResult<MXEntry>> TryGetMxEntryAsync(string domain, CancellationToken cancellationToken, bool disableDnsSec, DnsResolverType resolverType)
		{
			switch (resolverType)
			{
				case DnsResolverType.Auto:
					return TryGetMxEntryAsync(domain, cancellationToken, disableDnsSec);
				case DnsResolverType.Internal:
					return _Internal.TryGetMxEntryAsync(domain, cancellationToken, disableDnsSec);
				case DnsResolverType.External:
					return _External.TryGetMxEntryAsync(domain, cancellationToken, disableDnsSec);
				default:
					throw new InvalidEnumArgumentException(nameof(resolverType), (int)resolverType, typeof(DnsResolverType));
			}
		}

		/// <inheritdoc />
		Task<DnsResult<string>> IDnsService.TryGetTextEntriesAsync(string domain, CancellationToken cancellationToken, bool disableDnsSec, DnsResolverType resolverType)
		{
			switch (resolverType)
			{
				case DnsResolverType.Auto:
					return TryGetTextEntriesAsync(domain, cancellationToken, disableDnsSec);
				case DnsResolverType.Internal:
					return _Internal.TryGetTextEntriesAsync(domain, cancellationToken, disableDnsSec);
				case DnsResolverType.External:
					return _External.TryGetTextEntriesAsync(domain, cancellationToken, disableDnsSec);
				default:
					throw new InvalidEnumArgumentException(nameof(resolverType), (int)resolverType, typeof(DnsResolverType));
			}
		}

		/// <inheritdoc />
		Task<DnsResult<string>> IDnsService.TryResolveIPAddress(IPAddress address, CancellationToken cancellationToken, bool disableDnsSec, DnsResolverType resolverType)
		{
			switch (resolverType)
			{
				case DnsResolverType.Auto:
					return TryResolveIPAddress(address, cancellationToken, disableDnsSec);
				case DnsResolverType.Internal:
					return _Internal.TryResolveIPAddress(address, cancellationToken, disableDnsSec);
				case DnsResolverType.External:
					return _External.TryResolveIPAddress(address, cancellationToken, disableDnsSec);
				default:
					throw new InvalidEnumArgumentException(nameof(resolverType), (int)resolverType, typeof(DnsResolverType));
			}
		}

		/// <summary>
		/// Single-label names, names under an owned domain, and names with no organizational domain
		/// go to the internal resolver; everything else goes external.
		/// </summary>
		[NotNull]
		internal DnsClient GetResolver([NotNull] string host)
		{
			if (host.IsNullOrEmpty())
			{
				// Thrown for an empty string as well as null.
				throw new ArgumentNullException(nameof(host));
			}

			if (!DomainName.TryParse(host, out DomainName name))
			{
				throw new ArgumentException($"The host name {host} could not be parsed. It does not seem to be a valid host name.", nameof(host));
			}

			// The reserved-domain and public suffix checks apply regardless of the owned domains;
			// the suffix check is skipped when no suffix list is available. Once the suffix
			// list service exists, it throws NotInitializedException until its list has loaded.
			if (name.LabelCount == 1 || _OwnedDomains.Any(name.IsEqualOrSubDomainOf) || ReservedDomains.Any(name.IsEqualOrSubDomainOf) || (!ReferenceEquals(_PublicSuffixList, null) && _PublicSuffixList.GetOrganizationalDomainOrNull(host) == null))
			{
				_Trace.Verbose("Using resolver for internal queries since {0} is local.", host);
				return _Internal;
			}

			_Trace.Verbose("Using resolver for external queries.");
			return _External;
		}

		/// <summary>
		/// Special-use names that must never be sent to external DNS servers.
		/// </summary>
		private static readonly DomainName[] ReservedDomains =
		{
			DomainName.Parse("example.com"),
			DomainName.Parse("example.net"),
			DomainName.Parse("example.org"),
			DomainName.Parse("example"),
			DomainName.Parse("local"),
			DomainName.Parse("localhost"),
			DomainName.Parse("test"),
			DomainName.Parse("invalid")
		};

		/// <summary>
		/// Clears the resolver DNS records cache.
		/// </summary>
		public void ClearCache()
		{
			_Internal.ClearCache();
			_External.ClearCache();
		}

		/// <summary>
		/// Gets a host's IP addresses.
		/// </summary>
		/// <param name="host">The host name to get the addresses for.</param>
		/// <param name="cancellationToken">The cancellation token for this method.</param>
		/// <param name="disableDnsSec">Allows to disable DNSSEC queries.</param>
		/// <returns>
		/// The list of <see cref="T:System.Net.IPAddress"/>es of <paramref name="host"/>.
		/// </returns>
		public Task<DnsHostNameResult> TryGetHostEntryAsync(string host, CancellationToken cancellationToken, bool disableDnsSec)
		{
			using (_Trace.StartOperation("Looking up host entry {0}", host))
			{
				// Answered directly with the IPv4 loopback address, without any DNS query.
				if (host.Equals("localhost", StringComparison.OrdinalIgnoreCase))
				{
					return Task.FromResult(new DnsHostNameResult(host, IPAddress.Loopback.AsEnumerable(), null, host));
				}

				// An invalid name gives a result with the custom status code instead of the
				// exception GetResolver would throw.
				if (!DomainName.TryParse(host, out _))
				{
					_Trace.Verbose("Domain name is invalid. Aborting.");
					return Task.FromResult(new DnsHostNameResult(host, (DnsStatusCode)InvalidDomainNameStatusCode));
				}

				return GetResolver(host)
					.TryGetHostEntryAsync(host, cancellationToken, disableDnsSec);
			}
		}

		/// <summary>
		/// Gets a domain's mail exchanger entries (MX records).
		/// </summary>
		/// <param name="domain">The domain name to get the <see cref="T:Brarebex.Net.MXEntry"/> for.</param>
		/// <param name="cancellationToken">The cancellation token for this method.</param>
		/// <param name="disableDnsSec">Allows to disable DNSSEC queries.</param>
		/// <returns>The four main results of the MX query.</returns>
		public Task<DnsResult<MXEntry>> TryGetMxEntryAsync(string domain, CancellationToken cancellationToken, bool disableDnsSec)
		{
			using (_Trace.StartOperation("Looking up mx entry for {0}", domain))
			{
				if (!DomainName.TryParse(domain, out _))
				{
					_Trace.Verbose("Domain name is invalid. Aborting.");
					return Task.FromResult(new DnsResult<MXEntry>(domain, (DnsStatusCode)InvalidDomainNameStatusCode));
				}

				return GetResolver(domain)
					.TryGetMxEntryAsync(domain, cancellationToken, disableDnsSec);
			}
		}

		/// <summary>
		/// Gets the DNS text entries of a domain.
		/// </summary>
		/// <param name="domain">The domain name to get the <see cref="T:System.String"/> for.</param>
		/// <param name="cancellationToken">The cancellation token for this method.</param>
		/// <param name="disableDnsSec">Allows to disable DNSSEC queries.</param>
		/// <returns>The four main results of the DNS query.</returns>
		public Task<DnsResult<string>> TryGetTextEntriesAsync(string domain, CancellationToken cancellationToken, bool disableDnsSec)
		{
			using (_Trace.StartOperation("Looking up text entries for {0}", domain))
			{
				if (!DomainName.TryParse(domain, out _))
				{
					_Trace.Verbose("Domain name is invalid. Aborting.");
					return Task.FromResult(new DnsResult<string>(domain, (DnsStatusCode)InvalidDomainNameStatusCode));
				}

				return GetResolver(domain)
					.TryGetTextEntriesAsync(domain, cancellationToken, disableDnsSec);
			}
		}

		/// <summary>
		/// Tries to resolve a reverted IP address to an actual host name.
		/// </summary>
		/// <param name="address">The <see cref="T:System.Net.IPAddress" /> to look up.</param>
		/// <param name="cancellationToken">The cancellation token for this method.</param>
		/// <param name="disableDnsSec">Allows to disable DNSSEC queries.</param>
		/// <returns>The <see cref="T:System.String" /> which is returned by the DNS query.</returns>
		public Task<DnsResult<string>> TryResolveIPAddress(IPAddress address, CancellationToken cancellationToken, bool disableDnsSec)
		{
			using (_Trace.StartOperation("Looking up ip address {0}", address))
			{
				// Non-routable addresses, such as private ranges, are resolved by the internal
				// resolver, because only it can know their reverse zones.
				if (address.IsRoutable())
				{
					return _External.TryResolveIPAddress(address, cancellationToken, disableDnsSec);
				}

				return _Internal.TryResolveIPAddress(address, cancellationToken, disableDnsSec);
			}
		}
	}
}
