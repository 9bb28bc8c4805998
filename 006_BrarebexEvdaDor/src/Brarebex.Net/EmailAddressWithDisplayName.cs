using System;
using System.Collections.Generic;
using System.Text;
using JetBrains.Annotations;

namespace Brarebex.Net
{
	/// <summary>
	/// A mailbox of an address header (From, Sender, To, Cc): an address and an optional display name.
	/// </summary>
	[Serializable]
	public sealed class EmailAddressWithDisplayName : IEquatable<EmailAddressWithDisplayName>
	{
		private const string PhraseSpecials = "()<>[]:;@\\,.\"";
		private static readonly char[] AddressCharacters = { '@', '<', '>' };

		/// <summary>
		/// A mailbox with the empty address and no display name.
		/// </summary>
		public static readonly EmailAddressWithDisplayName Empty = new EmailAddressWithDisplayName(EmailAddress.Empty, string.Empty);

		/// <summary>
		/// Gets the address.
		/// </summary>
		[NotNull]
		public EmailAddress MailAddress { get; }

		/// <summary>
		/// Gets the display name, unquoted; empty when there is none.
		/// </summary>
		[NotNull]
		public string DisplayName { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="EmailAddressWithDisplayName"/> class.
		/// </summary>
		/// <param name="mailAddress">The address.</param>
		/// <param name="displayName">The display name; <c>null</c> for none.</param>
		public EmailAddressWithDisplayName([NotNull] EmailAddress mailAddress, [CanBeNull] string displayName)
		{
			MailAddress = mailAddress ?? throw new ArgumentNullException(nameof(mailAddress));
			DisplayName = displayName?.Trim() ?? string.Empty;
		}

		/// <summary>
		/// Reads the mailboxes of an (already decoded) address header value such as
		/// <c>"Doe, John" &lt;john@example.com&gt;, jane@example.com (Jane), Team: a@example.com;</c>.
		/// </summary>
		/// <remarks>
		/// Group names are dropped and their members returned. Entries that hold no valid address,
		/// and empty addresses ("&lt;&gt;"), are skipped. In the obsolete form "address (comment)" the
		/// comment becomes the display name.
		/// </remarks>
		/// <param name="value">The header value; <c>null</c> gives no mailboxes.</param>
		[NotNull]
		public static IEnumerable<EmailAddressWithDisplayName> Extract([CanBeNull] string value)
		{
			List<EmailAddressWithDisplayName> result = new List<EmailAddressWithDisplayName>();
			if (string.IsNullOrWhiteSpace(value))
			{
				return result;
			}

			// A decoded encoded-word may leave an unquoted comma in a display name ("Doe, John <j@example.com>");
			// an entry without "@", "<" and ">" is therefore kept and put in front of the next one.
			string pending = null;
			foreach (string entry in SplitAddressList(value))
			{
				string candidate = pending != null && entry.IndexOf('<') >= 0 ? pending + "," + entry : entry;
				EmailAddressWithDisplayName mailbox = ParseMailbox(candidate);
				if (mailbox != null)
				{
					result.Add(mailbox);
					pending = null;
				}
				else
				{
					pending = candidate.IndexOfAny(AddressCharacters) < 0 && !string.IsNullOrWhiteSpace(candidate) ? candidate : null;
				}
			}

			return result;
		}

		/// <summary>
		/// Reads one mailbox such as <c>John Doe &lt;john@example.com&gt;</c> (for example a PGP user id). Text that
		/// holds no address becomes the display name of an entry with the empty address.
		/// </summary>
		[NotNull]
		public static EmailAddressWithDisplayName Parse([CanBeNull] string value)
		{
			return ParseMailbox(value) ?? new EmailAddressWithDisplayName(EmailAddress.Empty, value);
		}

		/// <summary>
		/// Two mailboxes are equal when their addresses are equal (ignoring case) and their display names are the same.
		/// </summary>
		public bool Equals(EmailAddressWithDisplayName other)
		{
			return other != null && MailAddress.Equals(other.MailAddress) && string.Equals(DisplayName, other.DisplayName, StringComparison.Ordinal);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as EmailAddressWithDisplayName);
		}

		public override int GetHashCode()
		{
			return MailAddress.GetHashCode();
		}

		private static IEnumerable<string> SplitAddressList(string value)
		{
			StringBuilder current = new StringBuilder();
			bool inQuotes = false;
			bool inAngle = false;
			int commentDepth = 0;

			for (int i = 0; i < value.Length; i++)
			{
				char c = value[i];

				if (c == '\\' && (inQuotes || commentDepth > 0) && i + 1 < value.Length)
				{
					current.Append(c).Append(value[++i]);
					continue;
				}

				if (inQuotes)
				{
					inQuotes = c != '"';
				}
				else if (commentDepth > 0)
				{
					if (c == '(')
					{
						commentDepth++;
					}
					else if (c == ')')
					{
						commentDepth--;
					}
				}
				else if (c == '"')
				{
					inQuotes = true;
				}
				else if (c == '(')
				{
					commentDepth = 1;
				}
				else if (inAngle)
				{
					inAngle = c != '>';
				}
				else if (c == '<')
				{
					inAngle = true;
				}
				else if (c == ',' || c == ';')
				{
					// ";" ends a group; both end the current entry.
					yield return current.ToString();
					current.Length = 0;
					continue;
				}
				else if (c == ':')
				{
					// Start of a group: the text so far is the group name.
					current.Length = 0;
					continue;
				}

				current.Append(c);
			}

			yield return current.ToString();
		}

		[CanBeNull]
		private static EmailAddressWithDisplayName ParseMailbox(string entry)
		{
			if (string.IsNullOrWhiteSpace(entry))
			{
				return null;
			}

			int angleStart = IndexOfUnquoted(entry, '<', 0);
			string phrase;
			string address;
			if (angleStart >= 0)
			{
				int angleEnd = IndexOfUnquoted(entry, '>', angleStart + 1);
				phrase = entry.Substring(0, angleStart);
				address = angleEnd >= 0
					? entry.Substring(angleStart + 1, angleEnd - angleStart - 1)
					: entry.Substring(angleStart + 1);
			}
			else
			{
				address = RemoveComments(entry, out string comment);
				phrase = comment;
			}

			if (!EmailAddress.TryParse(RemoveComments(address, out _).Trim(), out EmailAddress mailAddress) || mailAddress == EmailAddress.Empty)
			{
				return null;
			}

			return new EmailAddressWithDisplayName(mailAddress, DecodePhrase(phrase));
		}

		private static int IndexOfUnquoted(string value, char searched, int startIndex)
		{
			bool inQuotes = false;
			int commentDepth = 0;
			for (int i = startIndex; i < value.Length; i++)
			{
				char c = value[i];
				if (c == '\\' && (inQuotes || commentDepth > 0))
				{
					i++;
				}
				else if (inQuotes)
				{
					inQuotes = c != '"';
				}
				else if (commentDepth > 0)
				{
					commentDepth += c == '(' ? 1 : c == ')' ? -1 : 0;
				}
				else if (c == searched)
				{
					return i;
				}
				else if (c == '"')
				{
					inQuotes = true;
				}
				else if (c == '(')
				{
					commentDepth = 1;
				}
			}

			return -1;
		}

		/// <summary>
		/// Returns the value without its comments (outside quoted strings) and the text of the
		/// comments, joined by a space.
		/// </summary>
		private static string RemoveComments(string value, out string comments)
		{
			StringBuilder text = new StringBuilder();
			StringBuilder commentText = new StringBuilder();
			bool inQuotes = false;
			int commentDepth = 0;

			for (int i = 0; i < value.Length; i++)
			{
				char c = value[i];
				if (commentDepth > 0)
				{
					if (c == '\\' && i + 1 < value.Length)
					{
						commentText.Append(value[++i]);
					}
					else if (c == '(')
					{
						commentDepth++;
						commentText.Append(c);
					}
					else if (c == ')')
					{
						commentDepth--;
						if (commentDepth > 0)
						{
							commentText.Append(c);
						}
						else
						{
							commentText.Append(' ');
						}
					}
					else
					{
						commentText.Append(c);
					}

					continue;
				}

				if (inQuotes)
				{
					if (c == '\\' && i + 1 < value.Length)
					{
						text.Append(c);
						c = value[++i];
					}
					else if (c == '"')
					{
						inQuotes = false;
					}
				}
				else if (c == '"')
				{
					inQuotes = true;
				}
				else if (c == '(')
				{
					commentDepth = 1;
					continue;
				}

				text.Append(c);
			}

			comments = commentText.ToString().Trim();
			return text.ToString();
		}

		/// <summary>
		/// Turns a phrase into its text: quotes and escapes are removed, comments dropped, and runs of
		/// whitespace outside quotes become one space.
		/// </summary>
		private static string DecodePhrase(string phrase)
		{
			if (string.IsNullOrWhiteSpace(phrase))
			{
				return string.Empty;
			}

			string text = phrase.IndexOf('(') >= 0 ? RemoveComments(phrase, out _) : phrase;
			StringBuilder result = new StringBuilder();
			bool inQuotes = false;
			bool pendingSpace = false;

			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (inQuotes)
				{
					if (c == '"')
					{
						inQuotes = false;
					}
					else if (c == '\\' && i + 1 < text.Length)
					{
						result.Append(text[++i]);
					}
					else
					{
						result.Append(c);
					}

					continue;
				}

				if (char.IsWhiteSpace(c))
				{
					pendingSpace = result.Length > 0;
					continue;
				}

				if (pendingSpace)
				{
					result.Append(' ');
					pendingSpace = false;
				}

				if (c == '"')
				{
					inQuotes = true;
				}
				else
				{
					result.Append(c);
				}
			}

			return result.ToString().Trim();
		}

		/// <summary>
		/// The address without its display name; <c>null</c> gives <c>null</c>.
		/// </summary>
		public static explicit operator EmailAddress(EmailAddressWithDisplayName address)
		{
			return address?.MailAddress;
		}

		/// <summary>
		/// Returns the header form: the address alone, or <c>"Display Name" &lt;address&gt;</c>, where the
		/// display name is quoted only if it contains special characters.
		/// </summary>
		public override string ToString()
		{
			if (DisplayName.Length == 0)
			{
				return MailAddress.Address;
			}

			return FormatPhrase(DisplayName) + " <" + MailAddress.Address + ">";
		}

		private static string FormatPhrase(string displayName)
		{
			bool needsQuotes = false;
			foreach (char c in displayName)
			{
				if (PhraseSpecials.IndexOf(c) >= 0 || char.IsControl(c))
				{
					needsQuotes = true;
					break;
				}
			}

			if (!needsQuotes)
			{
				return displayName;
			}

			return "\"" + displayName.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
		}
	}
}
