using System.Configuration;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// A connection to a gateway role.
	/// </summary>
	public sealed class ServiceRoleConnectionConfigurationElement : RoleConnectionConfigurationElement
	{
		/// <summary>
		/// Gets or sets the host name the gateway role uses in SMTP.
		/// </summary>
		[ConfigurationProperty("smtpHostName")]
		public string SmtpHostName
		{
			get { return (string)this["smtpHostName"]; }
			set { this["smtpHostName"] = value; }
		}
	}
}
