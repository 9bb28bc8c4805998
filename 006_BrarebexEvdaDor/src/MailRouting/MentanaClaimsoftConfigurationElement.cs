using System;
using System.ComponentModel;
using System.Configuration;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// The account of this installation at the Mentana Claimsoft EGVP web services, which the
	/// Mentana Claimsoft De-Mail connectors send and receive through.
	/// </summary>
	public sealed class MentanaClaimsoftConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the URL of the web services.
		/// </summary>
		[ConfigurationProperty("serviceUrl", DefaultValue = null)]
		public Uri ServiceUrl
		{
			get { return (Uri)this["serviceUrl"]; }
			set { this["serviceUrl"] = value; }
		}

		/// <summary>
		/// Gets or sets the user name of the account.
		/// </summary>
		[ConfigurationProperty("username")]
		public string Username
		{
			get { return (string)this["username"]; }
			set { this["username"] = value; }
		}

		/// <summary>
		/// Gets or sets the password of the account.
		/// </summary>
		[ConfigurationProperty("password")]
		[TypeConverter(typeof(DpapiProtectedStringConverter))]
		public string Password
		{
			get { return (string)this["password"]; }
			set { this["password"] = value; }
		}
	}
}
