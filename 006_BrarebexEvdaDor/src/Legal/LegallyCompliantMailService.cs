/*
 * Keeps two case-insensitive sets of mail domains: trusted De-Mail domains, and domains allowed to
 * request confirmation of retrieve. It uses them to decide whether an address or domain is legally
 * compliant. Both sets are seeded from a configuration section, and the trusted set also gets
 * three built-in domains. Local changes are written back to the section and sent to replication
 * partners. Changes received through replication are applied without being sent back, except that
 * a Gateway forwards them. A reader-writer lock guards the sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using InfiniTec;
using InfiniTec.Collection.Generic;

using JetBrains.Annotations;

using Brarebex.Collections.Generic;
using Brarebex.Configuration;
using Brarebex.Net;
using Brarebex.EvdaDor.Configuration;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Security;

namespace Brarebex.EvdaDor.Legal
{
	[UsedImplicitly]
	public class LegallyCompliantMailService : ILegallyCompliantMailService
	{
		private const string EPostDomainPattern = "*.e-post.de";

		private readonly LegallyCompliantMailServiceConfigurationSection _Configuration;
		/// <summary>
		/// Only grows: the code here adds domains but never removes them.
		/// </summary>
		private readonly ISet<string> _DeMailTrustedDomains = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Not readonly, because updates replace the whole set instead of changing it in place.
		/// </summary>
		private ISet<string> _AllowedDeMailDomainsForConfirmationOfRetrieve = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		private readonly ReaderWriterLockSlim _ConfigurationLock = new ReaderWriterLockSlim();
		private readonly IReplicationService _ReplicationService;

		protected bool LegallyCompliantDomainsAreRegistered => _DeMailTrustedDomains.Any();

		#region Constructor

		public LegallyCompliantMailService(
			[NotNull] IConfigurationManager configurationManager,
			[NotNull] IReplicationService replicationService,
			[NotNull] IDiagnosticsService diagnosticsService)
		{
			if (configurationManager == null)
			{
				throw new ArgumentNullException(nameof(configurationManager));
			}

			if (diagnosticsService == null)
			{
				throw new ArgumentNullException(nameof(diagnosticsService));
			}

			_Configuration = LegallyCompliantMailServiceConfigurationSection.Open(configurationManager) ?? LegallyCompliantMailServiceConfigurationSection.Create(configurationManager);
			_ReplicationService = replicationService ?? throw new ArgumentNullException(nameof(replicationService));

			// Configured domains are added first, then the built-in ones below.
			_DeMailTrustedDomains.AddRange(_Configuration.DeMailDomains.Select(e => e.Name));

			//also accept these domains by default
			_DeMailTrustedDomains.AddRange(new[]
			{
				"fp-demail.de",
				"mc-demail.de",
				"de-mail.de"
			}, true);

			// Trace is an auto-property with an initializer, which runs before this constructor
			// body, so it is already set here.
			diagnosticsService.RegisterTraceCategory("De-Mail & E-Postbrief", Trace);

			_AllowedDeMailDomainsForConfirmationOfRetrieve.AddRange(_Configuration.DomainsAllowedForConfirmationOfRetrieve.Select(e => e.Name));

			// Incoming trusted-domain artifacts and confirmation-of-retrieve artifacts are routed
			// to the two Process handlers. A newly added partner receives the current sets through
			// OnReplicationPartnerAdded.
			_ReplicationService.SubscribeTo<AvailableDeMailDomainsReplicationArtifact>(ProcessDeMailDomainsUpdate)
							   .SubscribeTo<DeMailDomainsAllowedToUseConfirmationOfRetrieveReplicationArtifact>(ProcessOwnedDomainsAllowedToUseConfirmationOfRetrieve)
							   .ReplicationPartnerAdded += OnReplicationPartnerAdded;

			// Passes the full set, so the trace lists it both as the newly registered domains and
			// as the current list.
			TraceDeMailDomainRegistrationUpdate(_DeMailTrustedDomains);
		}

		#endregion

		protected bool IsEnabled => _Configuration.IsEnabled;

		public bool IsConfirmationOfRetrieveAvailable => _AllowedDeMailDomainsForConfirmationOfRetrieve.Any();

		public bool AreCompliantDomainsConfigured => _DeMailTrustedDomains.Any();

		protected InfiniTec.Diagnostics.Trace Trace { get; } = new InfiniTec.Diagnostics.Trace("Brarebex.EvdaDor.Legal.LegallyCompliantMailService");

		protected bool MaySetConfirmationOfRetrieve(string domain)
		{
			return _ConfigurationLock.Read(() => _AllowedDeMailDomainsForConfirmationOfRetrieve.Contains(domain));
		}

		private IEnumerable<Guid> ProcessOwnedDomainsAllowedToUseConfirmationOfRetrieve(ReplicationData<DeMailDomainsAllowedToUseConfirmationOfRetrieveReplicationArtifact> artifacts)
		{
			// Only the first artifact of the batch is applied, and its Id is returned at the end.
			var artifact = artifacts.Artefacts.First();
			var domains = artifact.Artifact.Domains.Execute();

			_ConfigurationLock.Write(() =>
				{
					// Set equality uses this set's case-insensitive comparer, so a list that
					// differs only in letter case causes no update and no forwarding.
					if (!_AllowedDeMailDomainsForConfirmationOfRetrieve.SetEquals(domains))
					{
						_AllowedDeMailDomainsForConfirmationOfRetrieve = new HashSet<string>(artifact.Artifact.Domains, StringComparer.OrdinalIgnoreCase);
						// The configuration is rewritten to match the received list.
						UpdateConfiguration(artifact.Artifact.Domains, _Configuration.DomainsAllowedForConfirmationOfRetrieve);

						if (ServiceManagement.CurrentRole == EvdaDorRoles.Gateway)
						{
							// All other systems get the update from the Management Console via the Management Service
							// -means: The Manamgenet Console needs to replicate this update to all gateways and the Gateway needs to forward it to
							//         the Management Service
							artifacts.Replicate(artifact.Artifact);
						}
					}
				});

			return artifact.Id.AsEnumerable();
		}

		public virtual void RegisterDeMailDomains(IEnumerable<string> domains)
		{
			RegisterDeMailDomains(domains, true);
		}

		private bool RegisterDeMailDomains(IEnumerable<string> domains, bool replicateChanges)
		{
			return _ConfigurationLock.Write(() =>
			{
				// Removes duplicates case-insensitively. This runs under the write lock, so the
				// superset check and the union happen together with respect to readers.
				domains = domains.ToHashSet(StringComparer.OrdinalIgnoreCase);

				// Example: trusted is {a.de, b.de} and the input is {B.DE, c.de}. c.de is missing,
				// so the union gives {a.de, b.de, c.de}, the configuration is rewritten with all
				// three, and only {B.DE, c.de} is replicated. An input of just {B.DE} changes
				// nothing and returns false.
				if (!_DeMailTrustedDomains.IsSupersetOf(domains))
				{
					_DeMailTrustedDomains.UnionWith(domains);
					TraceDeMailDomainRegistrationUpdate(domains);
					UpdateConfiguration(_DeMailTrustedDomains, _Configuration.DeMailDomains);

					// Updates received from replication pass false so they are not replicated
					// again from here; on a Gateway, ProcessDeMailDomainsUpdate forwards them
					// instead.
					if (replicateChanges)
					{
						_ReplicationService.Replicate(new AvailableDeMailDomainsReplicationArtifact(domains));
					}

					return true;
				}

				return false;
			});
		}

		private void TraceDeMailDomainRegistrationUpdate(IEnumerable<string> domains)
		{
			Trace.Information(6305,
							"The list of De-Mail domains has been updated. The following domains have been registered:\r\n\r\n\t{0};\r\n\r\nThe list of De-Mail domains is now:\r\n\r\n\t{1}",
							domains.OrderBy(s => s).Join(", "),
							_DeMailTrustedDomains.OrderBy(s => s).Join(", "));
		}

		public void UpdateMaySetConfirmationOfRetrieveForDomains(IEnumerable<string> allowedDomains)
		{
			allowedDomains = allowedDomains.Execute();

			// Nothing is stored or replicated when the new list equals the current set, ignoring
			// case.
			if (!_AllowedDeMailDomainsForConfirmationOfRetrieve.SetEquals(allowedDomains))
			{
				_AllowedDeMailDomainsForConfirmationOfRetrieve = allowedDomains.ToHashSet(StringComparer.OrdinalIgnoreCase);
				UpdateConfiguration(allowedDomains, _Configuration.DomainsAllowedForConfirmationOfRetrieve);

				_ReplicationService.Replicate(new DeMailDomainsAllowedToUseConfirmationOfRetrieveReplicationArtifact(allowedDomains));
			}
		}

		private IEnumerable<Guid> ProcessDeMailDomainsUpdate(ReplicationData<AvailableDeMailDomainsReplicationArtifact> artifacts)
		{
			var artifact = artifacts.Artefacts.First();
			var domains = artifact.Artifact.Domains.Execute();

			// True only when at least one domain was new, and only then does a Gateway forward the
			// artifact.
			var hasUpdate = RegisterDeMailDomains(domains, false);
			if (hasUpdate && ServiceManagement.CurrentRole == EvdaDorRoles.Gateway)
			{
				// All other systems get the update from the Management Console via the Management Service
				// -means: The Manamgenet Console needs to replicate this update to all gateways and the Gateway needs to forward it to
				//         the Management Service
				artifacts.Replicate(artifact.Artifact);
			}

			return artifact.Id.AsEnumerable();
		}

		private static void UpdateConfiguration(IEnumerable<string> domains, DomainReferenceConfigurationElementCollection configurationCollection)
		{
			// Clears and then adds, so the section mirrors the given domains exactly and in their
			// enumeration order.
			configurationCollection.Clear();
			configurationCollection.AddRange(domains.Select(s => new DomainReferenceConfigurationElement { Name = s }));
		}

		private void OnReplicationPartnerAdded(object sender, ReplicationPartnerAddedEventArgs e)
		{
			// Sends the current sets to a newly added partner under the read lock; an empty set is
			// not sent.
			_ConfigurationLock.Read(() =>
			{
				if (_AllowedDeMailDomainsForConfirmationOfRetrieve.Any())
				{
					e.Replicate(new DeMailDomainsAllowedToUseConfirmationOfRetrieveReplicationArtifact(_AllowedDeMailDomainsForConfirmationOfRetrieve));
				}

				if (_DeMailTrustedDomains.Any())
				{
					e.Replicate(new AvailableDeMailDomainsReplicationArtifact(_DeMailTrustedDomains));
				}
			});
		}

		public bool IsCompliantAddressOrDomain(string address)
		{
			return IsDeMailAddressOrDomain(address) || IsEpostAddressOrDomain(address);
		}

		public bool IsEpostAddressOrDomain(string address)
		{
			// Returns false whenever the service is disabled, whatever the address.
			return _ConfigurationLock.Read(() => _Configuration.IsEnabled && address.MatchesWildcardPattern(EPostDomainPattern));
		}

		public bool IsDeMailAddressOrDomain(string address)
		{
			if (string.IsNullOrEmpty(address))
			{
				return false;
			}

			if (!_Configuration.IsEnabled)
			{
				return false;
			}

			// Accepts either a full address, whose domain part is used, or a bare domain.
			var domain = EmailAddress.TryParse(address, out var emailAddress) ? emailAddress.Domain : address;

			// check if the domain is compliant with prefixes, sample: "host.sub.example.com" --> "example.com"
			var numbersOfSegments = domain.Split('.');
			// Keeps the last two labels, so "a.b.co.uk" becomes "co.uk". A single label such as
			// "localhost" is left unchanged and is looked up as it stands.
			if (numbersOfSegments.Length >= 2)
			{
				domain = numbersOfSegments[numbersOfSegments.Length - 2] + "." + numbersOfSegments[numbersOfSegments.Length - 1];
			}

			return _ConfigurationLock.Read(() =>  _DeMailTrustedDomains.Contains(domain));
		}
	}
}
