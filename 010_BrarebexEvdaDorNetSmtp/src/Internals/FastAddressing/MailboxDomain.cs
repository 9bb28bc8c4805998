using System;

namespace Brarebex.EvdaDor.Net.Smtp.Internals.FastAddressing
{
	/// <summary>
	/// Takes the domain from a mailbox without parsing the whole address, e.g. to pick the signing
	/// domain of a sender.
	/// </summary>
	internal static class MailboxDomain
	{
		/// <summary>
		/// Gets the part after the last '@' of <paramref name="mailbox"/>, without a closing '&gt;' and
		/// surrounding whitespace, in lower case. "Jane &lt;jane@Example.org&gt;" gives "example.org".
		/// </summary>
		/// <returns>False when there is no '@' or nothing follows it.</returns>
		public static bool TryGetDomain(string mailbox, out string domain)
		{
			domain = null;
			if (string.IsNullOrEmpty(mailbox))
			{
				return false;
			}

			int at = mailbox.LastIndexOf('@');
			if (at < 0)
			{
				return false;
			}

			int end = mailbox.IndexOf('>', at + 1);
			string value = (end < 0 ? mailbox.Substring(at + 1) : mailbox.Substring(at + 1, end - at - 1)).Trim();
			if (value.Length == 0)
			{
				return false;
			}

			domain = value.ToLowerInvariant();
			return true;
		}
	}
}
