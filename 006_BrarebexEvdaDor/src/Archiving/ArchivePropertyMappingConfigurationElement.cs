using System.Configuration;

namespace Brarebex.EvdaDor.Archiving
{
	/// <summary>
	/// Maps a property of an e-mail, as the gateway role names it, to a property of the archive.
	/// </summary>
	public sealed class ArchivePropertyMappingConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the name of the property on the gateway role.
		/// </summary>
		[ConfigurationProperty("gatewayRoleProperty", IsRequired = true, IsKey = true)]
		public string GatewayRoleProperty
		{
			get { return (string)this["gatewayRoleProperty"]; }
			set { this["gatewayRoleProperty"] = value; }
		}

		/// <summary>
		/// Gets or sets the name of the property in the archive.
		/// </summary>
		[ConfigurationProperty("archiveProperty")]
		public string ArchiveProperty
		{
			get { return (string)this["archiveProperty"]; }
			set { this["archiveProperty"] = value; }
		}
	}
}
