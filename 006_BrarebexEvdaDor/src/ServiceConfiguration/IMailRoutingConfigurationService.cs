namespace Brarebex.EvdaDor.ServiceConfiguration
{
	/// <summary>
	/// Defines a facet to configure the routing of mails between the gateway and the mail servers.
	/// The service implementing it is not in this repository, so no member is used yet.
	/// </summary>
	public interface IMailRoutingConfigurationService
	{
	}
}
