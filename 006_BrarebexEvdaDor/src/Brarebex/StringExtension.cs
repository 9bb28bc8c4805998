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
