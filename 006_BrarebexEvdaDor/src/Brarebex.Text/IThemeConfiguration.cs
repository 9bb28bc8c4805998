namespace Brarebex.Text
{
	/// <summary>
	/// The look of the mails and pages made from templates, as the templates read it. The colors
	/// are CSS colors, for example <c>#1a73e8</c>; the font size is a CSS length, for example <c>10pt</c>.
	/// </summary>
	public interface IThemeConfiguration
	{
		string FontFamily { get; }

		string FontSize { get; }

		string TextColor { get; }

		/// <summary>
		/// Gets the color of highlighted parts, such as headings and buttons.
		/// </summary>
		string SpotColor { get; }

		string BorderColor { get; }

		string ContentBackgroundColor { get; }

		string LogoBackgroundColor { get; }
	}
}
