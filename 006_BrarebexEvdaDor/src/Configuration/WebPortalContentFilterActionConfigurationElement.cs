using System.Configuration;

using Brarebex.EvdaDor.MailValidation;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// A named action the content filter takes for files uploaded to the Web Portal.
	/// </summary>
	public sealed class WebPortalContentFilterActionConfigurationElement : ContentFilterActionConfigurationElement
	{
		/// <summary>
		/// Gets or sets what is done with the file.
		/// </summary>
		[ConfigurationProperty("actionType", DefaultValue = WebPortalContentFilterActionType.NoChange)]
		public WebPortalContentFilterActionType ActionType
		{
			get { return (WebPortalContentFilterActionType)this["actionType"]; }
			set { this["actionType"] = value; }
		}
	}
}
