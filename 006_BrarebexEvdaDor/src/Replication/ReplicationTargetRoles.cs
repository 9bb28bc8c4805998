using System;

namespace Brarebex.EvdaDor.Replication
{
	/// <summary>
	/// The roles a replication artifact is sent to. The replication service hands an artifact to a
	/// partner by the kind of its connection: service role connections (the gateway roles, and
	/// from a gateway role the intranet role) and web role connections (the web portal roles, and
	/// from a web portal the intranet role). The other members name the same two kinds by the
	/// component that processes the artifact.
	/// </summary>
	[Flags]
	public enum ReplicationTargetRoles
	{
		/// <summary>
		/// The artifact is sent to no partner.
		/// </summary>
		None = 0,

		/// <summary>
		/// The gateway roles, reached through service role connections.
		/// </summary>
		GatewayRole = 1,

		/// <summary>
		/// The web portal roles, reached through web role connections.
		/// </summary>
		WebPortal = 2,

		/// <summary>
		/// The kind of partner the replication service selects service role connections for.
		/// </summary>
		IntranetRole = GatewayRole,

		/// <summary>
		/// The kind of partner the replication service selects web role connections for.
		/// </summary>
		ManagementRole = WebPortal,

		Gateway = GatewayRole,
		EvdaDorGateway = GatewayRole,
		AntiSpam = GatewayRole,
		MailDelivery = GatewayRole,
		ClientProxy = GatewayRole,
		EvdaDorNetworkInterface = GatewayRole,

		EvdaDorFrontend = WebPortal,
		InfrastructureComponent = WebPortal,
		DataStorage = WebPortal,

		/// <summary>
		/// The intranet role. A gateway role or a web portal reaches it over its only partner
		/// connection, whichever kind that is.
		/// </summary>
		Intranet = GatewayRole | WebPortal,
		EvdaDorIntranetRole = Intranet,
		Management = Intranet,
		ManagementService = Intranet,
		ManagementConsole = Intranet,
		AdministrativeConsole = Intranet,
		ConfigurationMaster = Intranet,
		ClientAccessServer = Intranet,
		ClusterRestoreTool = Intranet,

		/// <summary>
		/// Every role.
		/// </summary>
		Server = GatewayRole | WebPortal,
		EvdaDor = Server
	}
}
