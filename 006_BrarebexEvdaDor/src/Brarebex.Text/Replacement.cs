using System;
using System.Globalization;

using JetBrains.Annotations;

namespace Brarebex.Text
{
	/// <summary>
	/// A value that replaces the placeholder <c>{Name}</c> in a template.
	/// </summary>
	public sealed class Replacement
	{
		/// <param name="name">The placeholder name, without braces; compared case-insensitively.</param>
		/// <param name="value">The value; it is formatted with the current culture when it is inserted.</param>
		/// <param name="isHtml">
		/// <c>true</c> if the value is HTML markup that is inserted into HTML bodies as it is;
		/// <c>false</c> if it is text that is HTML encoded there.
		/// </param>
		public Replacement([NotNull] string name, [CanBeNull] object value, bool isHtml)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException(nameof(name));
			}

			Name = name;
			Value = value;
			IsHtml = isHtml;
		}

		[NotNull]
		public string Name { get; }

		[CanBeNull]
		public object Value { get; }

		public bool IsHtml { get; }

		/// <summary>
		/// Formats the value with the current culture, so numbers and dates follow the language the
		/// template is rendered in; null gives an empty string.
		/// </summary>
		public string GetText()
		{
			return Convert.ToString(Value, CultureInfo.CurrentCulture) ?? string.Empty;
		}

		public override string ToString()
		{
			return "{" + Name + "}: " + GetText();
		}
	}
}
