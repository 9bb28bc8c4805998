using System;
using System.Collections.Generic;
using System.Linq;

using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.Legal
{
	/// <summary>
	/// A list of De-Mail domains sent between the gateways and the management service.
	/// </summary>
	[Serializable]
	public abstract class DeMailDomainsReplicationArtifact : ReplicationArtifact
	{
		public IEnumerable<string> Domains { get; }

		protected DeMailDomainsReplicationArtifact(IEnumerable<string> domains)
		{
			Domains = domains?.ToArray() ?? throw new ArgumentNullException(nameof(domains));
		}
	}

	/// <summary>
	/// De-Mail domains to be trusted in addition to those already known.
	/// </summary>
	[Serializable]
	[ReplicationArtefactConfiguration(ReplicationTargetRoles.Server)]
	public class AvailableDeMailDomainsReplicationArtifact : DeMailDomainsReplicationArtifact
	{
		public AvailableDeMailDomainsReplicationArtifact(IEnumerable<string> domains)
			: base(domains)
		{
		}
	}

	/// <summary>
	/// The whole list of De-Mail domains that may ask for a confirmation of retrieve.
	/// </summary>
	[Serializable]
	[ReplicationArtefactConfiguration(ReplicationTargetRoles.Server)]
	public class DeMailDomainsAllowedToUseConfirmationOfRetrieveReplicationArtifact : DeMailDomainsReplicationArtifact
	{
		public DeMailDomainsAllowedToUseConfirmationOfRetrieveReplicationArtifact(IEnumerable<string> domains)
			: base(domains)
		{
		}
	}
}
