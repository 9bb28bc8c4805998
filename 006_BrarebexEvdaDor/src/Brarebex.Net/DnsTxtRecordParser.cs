using System;
using System.Collections.Generic;

namespace Brarebex.Net
{
	/// <summary>
	/// Parses TXT records in the tag-list format used by DKIM and DMARC (RFC 6376, section 3.2),
	/// e.g. "v=DKIM1; k=rsa; p=MIGf...".
	/// </summary>
	public static class DnsTxtRecordParser
	{
		private static readonly char[] _TagSeparator = { ';' };
		private static readonly char[] _Whitespace = { ' ', '\t', '\r', '\n' };

		/// <summary>
		/// Splits a record into its tags, in the order they appear. A trailing ";" and empty tags
		/// are allowed. Duplicate tag names are returned as they are.
		/// </summary>
		/// <returns>The tags, or an empty list if the record is empty or is not a valid tag-list;
		/// this method does not throw for malformed input.</returns>
		public static IReadOnlyList<DnsTxtRecordTag> ParseRecord(string record)
		{
			var result = new List<DnsTxtRecordTag>();
			if (string.IsNullOrEmpty(record))
			{
				return result;
			}

			foreach (var tagSpec in record.Split(_TagSeparator))
			{
				if (tagSpec.Trim(_Whitespace).Length == 0)
				{
					continue;
				}

				var indexOfEquals = tagSpec.IndexOf('=');
				if (indexOfEquals < 0)
				{
					return Array.Empty<DnsTxtRecordTag>();
				}

				var name = tagSpec.Substring(0, indexOfEquals).Trim(_Whitespace);
				if (!IsValidTagName(name))
				{
					return Array.Empty<DnsTxtRecordTag>();
				}

				result.Add(new DnsTxtRecordTag(name, tagSpec.Substring(indexOfEquals + 1).Trim(_Whitespace)));
			}

			return result;
		}

		/// <summary>
		/// tag-name = ALPHA *ALNUMPUNC, where ALNUMPUNC is a letter, a digit or "_".
		/// </summary>
		private static bool IsValidTagName(string name)
		{
			if (name.Length == 0 || !IsAsciiLetter(name[0]))
			{
				return false;
			}

			for (var i = 1; i < name.Length; i++)
			{
				var c = name[i];
				if (!IsAsciiLetter(c) && !(c >= '0' && c <= '9') && c != '_')
				{
					return false;
				}
			}

			return true;
		}

		private static bool IsAsciiLetter(char c)
		{
			return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
		}
	}
}
