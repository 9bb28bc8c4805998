/*
 * Immutable carrier of seven theme strings for the Outlook add-in; the constructor stores each
 * argument unchanged, without checks, so any of them may be null.
 */
using Brarebex.Text;

namespace Portal.Code
{
    /// <summary>
    /// The portal's theme as handed to the Outlook add-in with the user settings.
    /// </summary>
    public sealed class ThemeConfiguration : IThemeConfiguration
    {
        /// <summary>
        /// All arguments are strings taken by position, so swapping two colors still compiles; keep
        /// the order fontFamily, fontSize, textColor, spotColor, borderColor,
        /// contentBackgroundColor, logoBackgroundColor.
        /// </summary>
        public ThemeConfiguration(string fontFamily, string fontSize, string textColor, string spotColor, string borderColor, string contentBackgroundColor, string logoBackgroundColor)
        {
            FontFamily = fontFamily;
            FontSize = fontSize;
            TextColor = textColor;
            SpotColor = spotColor;
            BorderColor = borderColor;
            ContentBackgroundColor = contentBackgroundColor;
            LogoBackgroundColor = logoBackgroundColor;
        }

        public string FontFamily { get; }

        public string FontSize { get; }

        public string TextColor { get; }

        public string SpotColor { get; }

        public string BorderColor { get; }

        public string ContentBackgroundColor { get; }

        public string LogoBackgroundColor { get; }
    }
}
