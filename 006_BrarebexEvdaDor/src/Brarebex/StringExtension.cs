using System;
using System.Globalization;

namespace Brarebex
{
	/// <summary>
	/// Extension methods for <see cref="string"/>.
	/// </summary>
	public static class StringExtension
	{
		private static readonly IdnMapping _IdnMapping = new IdnMapping();

		public static bool IsNullOrEmpty(this string value)
		{
			return string.IsNullOrEmpty(value);
		}

		public static bool IsNotNullOrEmpty(this string value)
		{
			return !string.IsNullOrEmpty(value);
		}

		/// <summary>
		/// Determines whether the value matches the pattern, ignoring case: '*' stands for any run of characters, '?' for one
		/// character. A null value matches no pattern.
		/// </summary>
		public static bool MatchesWildcardPattern(this string value, string pattern)
		{
			if (value == null || pattern == null)
			{
				return false;
			}

			string expression = "^" + System.Text.RegularExpressions.Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
			return System.Text.RegularExpressions.Regex.IsMatch(value, expression, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.CultureInvariant);
		}

		public static bool IsNullOrWhiteSpace(this string value)
		{
			return string.IsNullOrWhiteSpace(value);
		}

		public static bool IsNotNullOrWhiteSpace(this string value)
		{
			return !string.IsNullOrWhiteSpace(value);
		}

		/// <summary>
		/// Returns <see langword="null"/> for an empty string, otherwise the value itself.
		/// </summary>
		public static string NullForEmpty(this string value)
		{
			return string.IsNullOrEmpty(value) ? null : value;
		}

		/// <summary>
		/// Cuts the value down to at most <paramref name="maxLength"/> characters; <see langword="null"/> stays <see langword="null"/>.
		/// </summary>
		public static string WithMaxLength(this string value, int maxLength)
		{
			if (maxLength < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(maxLength), maxLength, "The maximum length must not be negative.");
			}

			if (value == null || value.Length <= maxLength)
			{
				return value;
			}

			return value.Substring(0, maxLength);
		}

		/// <summary>
		/// Converts an internationalized domain name to its ASCII (punycode) form. Values that are
		/// null, empty, pure ASCII or no valid domain name are returned unchanged.
		/// </summary>
		public static string ToPunycodeIfNecessary(this string domain)
		{
			if (string.IsNullOrEmpty(domain) || IsAscii(domain))
			{
				return domain;
			}

			try
			{
				lock (_IdnMapping)
				{
					return _IdnMapping.GetAscii(domain);
				}
			}
			catch (ArgumentException)
			{
				return domain;
			}
		}

		private static bool IsAscii(string value)
		{
			foreach (char c in value)
			{
				if (c > 0x7F)
				{
					return false;
				}
			}

			return true;
		}
	}
}
