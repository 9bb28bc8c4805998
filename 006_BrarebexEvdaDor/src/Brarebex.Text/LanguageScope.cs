using System;
using System.Globalization;

namespace Brarebex.Text
{
	/// <summary>
	/// Switches the culture and the UI culture of the current context until the scope is disposed, which restores the
	/// cultures that were active before.
	/// </summary>
	/// <example>
	/// <code>using (new LanguageScope(CultureInfo.GetCultureInfo("de-DE"))) { ... }</code>
	/// </example>
	public sealed class LanguageScope : IDisposable
	{
		private readonly CultureInfo _PreviousCulture;
		private readonly CultureInfo _PreviousUICulture;
		private bool _IsDisposed;

		/// <summary>
		/// Switches to the culture of the given name, e.g. "en-us".
		/// </summary>
		public LanguageScope(string cultureName)
			: this(CultureInfo.GetCultureInfo(cultureName))
		{
		}

		public LanguageScope(CultureInfo culture)
			: this(culture, culture)
		{
		}

		/// <summary>
		/// Switches to the cultures of the given names, e.g. "en-us": the first for formatting, the second for texts.
		/// </summary>
		public LanguageScope(string cultureName, string uiCultureName)
			: this(CultureInfo.GetCultureInfo(cultureName), CultureInfo.GetCultureInfo(uiCultureName))
		{
		}

		public LanguageScope(CultureInfo culture, CultureInfo uiCulture)
		{
			if (culture == null)
			{
				throw new ArgumentNullException(nameof(culture));
			}

			if (uiCulture == null)
			{
				throw new ArgumentNullException(nameof(uiCulture));
			}

			_PreviousCulture = CultureInfo.CurrentCulture;
			_PreviousUICulture = CultureInfo.CurrentUICulture;

			CultureInfo.CurrentCulture = culture;
			CultureInfo.CurrentUICulture = uiCulture;
		}

		public void Dispose()
		{
			if (_IsDisposed)
			{
				return;
			}

			_IsDisposed = true;
			CultureInfo.CurrentCulture = _PreviousCulture;
			CultureInfo.CurrentUICulture = _PreviousUICulture;
		}
	}
}
