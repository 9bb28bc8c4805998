using System.Configuration;

using Brarebex.Text;

namespace Brarebex.EvdaDor.Theme
{
	/// <summary>
	/// The theme of the mails and pages made from templates, as stored in the configuration. The
	/// colors are CSS colors, the font size a CSS length.
	/// </summary>
	public sealed class TemplateThemeConfigurationElement : ConfigurationElement, IThemeConfiguration
	{
		[ConfigurationProperty("fontFamily")]
		public string FontFamily
		{
			get { return (string)this["fontFamily"]; }
			set { this["fontFamily"] = value; }
		}

		[ConfigurationProperty("fontSize")]
		public string FontSize
		{
			get { return (string)this["fontSize"]; }
			set { this["fontSize"] = value; }
		}

		[ConfigurationProperty("textColor")]
		public string TextColor
		{
			get { return (string)this["textColor"]; }
			set { this["textColor"] = value; }
		}

		[ConfigurationProperty("spotColor")]
		public string SpotColor
		{
			get { return (string)this["spotColor"]; }
			set { this["spotColor"] = value; }
		}

		[ConfigurationProperty("borderColor")]
		public string BorderColor
		{
			get { return (string)this["borderColor"]; }
			set { this["borderColor"] = value; }
		}

		[ConfigurationProperty("contentBackgroundColor")]
		public string ContentBackgroundColor
		{
			get { return (string)this["contentBackgroundColor"]; }
			set { this["contentBackgroundColor"] = value; }
		}

		[ConfigurationProperty("logoBackgroundColor")]
		public string LogoBackgroundColor
		{
			get { return (string)this["logoBackgroundColor"]; }
			set { this["logoBackgroundColor"] = value; }
		}
	}
}
