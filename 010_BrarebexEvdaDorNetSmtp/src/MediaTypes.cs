using System;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Compares media types such as "text/plain".
	/// </summary>
	public static class MediaTypes
	{
		/// <summary>
		/// Determines whether <paramref name="mediaType"/> is of the <paramref name="expected"/> media type.
		/// Case, parameters (";charset=...") and an "x-" prefix of the subtype are ignored, so
		/// "application/x-tnef" matches "application/tnef". An expected value without subtype, like
		/// "text/" or "text", matches every subtype, and "*" stands for any type or subtype.
		/// </summary>
		/// <param name="mediaType">The media type to test, e.g. the Content-Type of a part.</param>
		/// <param name="expected">The media type to compare with.</param>
		public static bool IsOfMediaType([CanBeNull] string mediaType, [CanBeNull] string expected)
		{
			if (!TrySplit(mediaType, out string type, out string subtype) || !TrySplit(expected, out string expectedType, out string expectedSubtype))
			{
				return false;
			}

			if (!Matches(type, expectedType))
			{
				return false;
			}

			return expectedSubtype.Length == 0 || Matches(subtype, expectedSubtype);
		}

		private static bool Matches(string value, string expected)
		{
			return value == "*" || expected == "*" || string.Equals(value, expected, StringComparison.Ordinal);
		}

		/// <summary>
		/// Splits a media type into its lower case type and subtype; the subtype is empty when it is missing.
		/// </summary>
		private static bool TrySplit(string mediaType, out string type, out string subtype)
		{
			type = null;
			subtype = null;

			if (string.IsNullOrWhiteSpace(mediaType))
			{
				return false;
			}

			string value = mediaType;
			int parameterStart = value.IndexOf(';');
			if (parameterStart >= 0)
			{
				value = value.Substring(0, parameterStart);
			}

			value = value.Trim().Trim('"').ToLowerInvariant();
			if (value.Length == 0)
			{
				return false;
			}

			int slash = value.IndexOf('/');
			if (slash < 0)
			{
				type = value;
				subtype = string.Empty;
				return true;
			}

			type = value.Substring(0, slash).Trim();
			subtype = value.Substring(slash + 1).Trim();
			if (subtype.StartsWith("x-", StringComparison.Ordinal))
			{
				subtype = subtype.Substring(2);
			}

			return type.Length > 0;
		}
	}
}
