using System;

using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.UrlSafeguard
{
	public enum UrlSafeguardWhitelistEntityReplicationArtifactOperation
	{
		Add,
		Remove
	}

	/// <summary>
	/// Adds a domain to or removes it from the manual whitelist of a tenant.
	/// </summary>
	[Serializable]
	[ReplicationArtefactConfiguration(ReplicationTargetRoles.WebPortal)]
	public class UrlSafeguardWhitelistEntityReplicationArtifact : ReplicationArtifact
	{
		public int TenantId { get; }

		public string Domain { get; }

		public UrlSafeguardWhitelistEntityReplicationArtifactOperation Operation { get; }

		public UrlSafeguardWhitelistEntityReplicationArtifact(int tenantId, string domain, UrlSafeguardWhitelistEntityReplicationArtifactOperation operation)
		{
			TenantId = tenantId;
			Domain = domain;
			Operation = operation;
		}
	}

	/// <summary>
	/// Turns the curated whitelist on or off for a tenant.
	/// </summary>
	[Serializable]
	[ReplicationArtefactConfiguration(ReplicationTargetRoles.WebPortal)]
	public class UrlSafeguardWhitelistSettingsReplicationArtifact : ReplicationArtifact
	{
		public int TenantId { get; }

		public bool UseCuratedWhitelist { get; }

		public UrlSafeguardWhitelistSettingsReplicationArtifact(int tenantId, bool useCuratedWhitelist)
		{
			TenantId = tenantId;
			UseCuratedWhitelist = useCuratedWhitelist;
		}
	}
}
