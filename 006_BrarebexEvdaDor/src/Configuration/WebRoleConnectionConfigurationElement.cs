namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// A connection to a web role that runs the web portal.
	/// </summary>
	public sealed class WebRoleConnectionConfigurationElement : RoleConnectionConfigurationElement
	{
	}
}
