using System;

namespace Brarebex.EvdaDor.Theme
{
	/// <summary>
	/// The look of the mails and pages made from templates. The colors are CSS colors, for
	/// example <c>#1a73e8</c>; the font size is a CSS length, for example <c>10pt</c>.
	/// </summary>
	[Serializable]
	public class TemplateThemeConfiguration
	{
		public string FontFamily { get; set; }

		public string FontSize { get; set; }

		public string TextColor { get; set; }

		/// <summary>
		/// Gets or sets the color of highlighted parts, such as headings and buttons.
		/// </summary>
		public string SpotColor { get; set; }

		public string BorderColor { get; set; }

		public string ContentBackgroundColor { get; set; }

		public string LogoBackgroundColor { get; set; }
	}
}
