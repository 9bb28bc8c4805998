using System.Configuration;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// A header value a mail is matched against.
	/// </summary>
	public sealed class HeaderMatchConfigurationElement : ConfigurationElement
	{
		/// <summary>
		/// Gets or sets the name of the header.
		/// </summary>
		[ConfigurationProperty("headerName", IsRequired = true)]
		public string HeaderName
		{
			get { return (string)this["headerName"]; }
			set { this["headerName"] = value; }
		}

		/// <summary>
		/// Gets or sets the value the header must have.
		/// </summary>
		[ConfigurationProperty("value")]
		public string Value
		{
			get { return (string)this["value"]; }
			set { this["value"] = value; }
		}
	}
}
