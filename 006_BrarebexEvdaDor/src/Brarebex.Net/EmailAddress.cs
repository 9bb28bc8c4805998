using System;
using JetBrains.Annotations;

namespace Brarebex.Net
{
	/// <summary>
	/// An e-mail address (addr-spec, RFC 5321/5322) without a display name.
	/// </summary>
	/// <remarks>
	/// Two addresses are equal when local part and domain match, ignoring case.
	/// <see cref="Empty"/> stands for the null reverse-path "&lt;&gt;" of an SMTP envelope.
	/// </remarks>
	[Serializable]
	public sealed class EmailAddress : IEquatable<EmailAddress>
	{
		private const string AtextSpecials = "!#$%&'*+-/=?^_`{|}~";

		/// <summary>
		/// The empty address, as used for the sender of delivery status notifications.
		/// </summary>
		public static readonly EmailAddress Empty = new EmailAddress(string.Empty, string.Empty);

		/// <summary>
		/// Gets the part in front of the last "@", including the quotes of a quoted local part.
		/// </summary>
		public string LocalPart { get; }

		/// <summary>
		/// Gets the part behind the last "@".
		/// </summary>
		public string Domain { get; }

		/// <summary>
		/// Gets the address in the form local-part@domain; empty for <see cref="Empty"/>.
		/// </summary>
		public string Address => LocalPart.Length == 0 && Domain.Length == 0 ? string.Empty : LocalPart + "@" + Domain;

		/// <summary>
		/// Initializes a new instance of the <see cref="EmailAddress"/> class from its string form.
		/// </summary>
		/// <param name="address">The address, optionally in angle brackets; "" and "&lt;&gt;" give the empty address.</param>
		/// <exception cref="FormatException">The address is not valid.</exception>
		[Newtonsoft.Json.JsonConstructor]
		public EmailAddress([NotNull] string address)
		{
			if (address == null)
			{
				throw new ArgumentNullException(nameof(address));
			}

			if (!TrySplit(address, out string localPart, out string domain))
			{
				throw new FormatException(string.Format("'{0}' is not a valid e-mail address.", address));
			}

			LocalPart = localPart;
			Domain = domain;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EmailAddress"/> class from its parts, unchecked.
		/// </summary>
		public EmailAddress(string localPart, string domain)
		{
			LocalPart = localPart;
			Domain = domain;
		}

		/// <summary>
		/// Makes an address from its parts, as stored apart in the databases.
		/// </summary>
		/// <param name="localPart">The part in front of the "@".</param>
		/// <param name="domain">The part behind the "@".</param>
		/// <param name="validate">Parse the joined parts, so that an invalid address throws a <see cref="FormatException"/>.</param>
		public static EmailAddress Create([NotNull] string localPart, [NotNull] string domain, bool validate)
		{
			if (localPart == null)
			{
				throw new ArgumentNullException(nameof(localPart));
			}

			if (domain == null)
			{
				throw new ArgumentNullException(nameof(domain));
			}

			return validate ? Parse(localPart + "@" + domain) : new EmailAddress(localPart, domain);
		}

		/// <summary>
		/// Parses an address.
		/// </summary>
		/// <param name="address">The address, optionally in angle brackets; "" and "&lt;&gt;" give <see cref="Empty"/>.</param>
		/// <exception cref="FormatException">The address is not valid.</exception>
		public static EmailAddress Parse([NotNull] string address)
		{
			if (address == null)
			{
				throw new ArgumentNullException(nameof(address));
			}

			if (!TryParse(address, out EmailAddress result))
			{
				throw new FormatException(string.Format("'{0}' is not a valid e-mail address.", address));
			}

			return result;
		}

		/// <summary>
		/// Parses an address without throwing.
		/// </summary>
		/// <param name="address">The address, optionally in angle brackets.</param>
		/// <param name="result">The address, or <see langword="null"/> if it is not valid.</param>
		/// <param name="allowEmpty">Whether "" and "&lt;&gt;" are taken as <see cref="Empty"/>; otherwise they are refused.</param>
		public static bool TryParse([CanBeNull] string address, out EmailAddress result, bool allowEmpty)
		{
			if (!TryParse(address, out result) || (!allowEmpty && result == Empty))
			{
				result = null;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Whether the text is a valid, non-empty mail address.
		/// </summary>
		public static bool IsValid([CanBeNull] string address)
		{
			return TryParse(address, out _, false);
		}

		internal static bool TryParse([CanBeNull] string address, out EmailAddress result)
		{
			if (address == null || !TrySplit(address, out string localPart, out string domain))
			{
				result = null;
				return false;
			}

			result = localPart.Length == 0 ? Empty : new EmailAddress(localPart, domain);
			return true;
		}

		private static bool TrySplit(string address, out string localPart, out string domain)
		{
			localPart = string.Empty;
			domain = string.Empty;

			string value = address.Trim();
			if (value.Length >= 2 && value[0] == '<' && value[value.Length - 1] == '>')
			{
				value = value.Substring(1, value.Length - 2).Trim();
			}

			if (value.Length == 0)
			{
				return true;
			}

			// A source route (RFC 5321 "@relay1,@relay2:user@domain") is ignored.
			if (value[0] == '@')
			{
				int colon = value.IndexOf(':');
				if (colon < 0)
				{
					return false;
				}

				value = value.Substring(colon + 1);
			}

			// The domain cannot contain "@", so the last one separates it even when a quoted local
			// part contains "@".
			int at = value.LastIndexOf('@');
			if (at <= 0 || at == value.Length - 1)
			{
				return false;
			}

			string local = value.Substring(0, at);
			string host = value.Substring(at + 1);

			if (!IsValidLocalPart(local) || !IsValidDomain(host))
			{
				return false;
			}

			localPart = local;
			domain = host;
			return true;
		}

		private static bool IsValidLocalPart(string localPart)
		{
			if (localPart[0] == '"')
			{
				return IsValidQuotedString(localPart);
			}

			foreach (string atom in localPart.Split('.'))
			{
				if (atom.Length == 0)
				{
					return false;
				}

				foreach (char c in atom)
				{
					if (!IsAtext(c))
					{
						return false;
					}
				}
			}

			return true;
		}

		private static bool IsValidQuotedString(string value)
		{
			if (value.Length < 2 || value[value.Length - 1] != '"')
			{
				return false;
			}

			for (int i = 1; i < value.Length - 1; i++)
			{
				char c = value[i];
				if (c == '\r' || c == '\n' || c == '"')
				{
					return false;
				}

				if (c == '\\')
				{
					// The escaped character must lie inside the quotes.
					i++;
					if (i >= value.Length - 1)
					{
						return false;
					}
				}
			}

			return true;
		}

		private static bool IsValidDomain(string domain)
		{
			if (domain.Length > 255)
			{
				return false;
			}

			if (domain[0] == '[')
			{
				if (domain.Length < 3 || domain[domain.Length - 1] != ']')
				{
					return false;
				}

				for (int i = 1; i < domain.Length - 1; i++)
				{
					char c = domain[i];
					if (c == '[' || c == ']' || c == '\\' || char.IsWhiteSpace(c) || char.IsControl(c))
					{
						return false;
					}
				}

				return true;
			}

			foreach (string label in domain.Split('.'))
			{
				if (label.Length == 0 || label.Length > 63 || label[0] == '-' || label[label.Length - 1] == '-')
				{
					return false;
				}

				foreach (char c in label)
				{
					// Underscores are not allowed in host names but occur in practice; non-ASCII
					// characters are international domain names not yet converted to punycode.
					if (!(IsAsciiLetterOrDigit(c) || c == '-' || c == '_' || c > 127))
					{
						return false;
					}
				}
			}

			return true;
		}

		private static bool IsAtext(char c)
		{
			// Characters above 127 are allowed for internationalized addresses (RFC 6531).
			return IsAsciiLetterOrDigit(c) || AtextSpecials.IndexOf(c) >= 0 || (c > 127 && !char.IsWhiteSpace(c) && !char.IsControl(c));
		}

		private static bool IsAsciiLetterOrDigit(char c)
		{
			return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9');
		}

		/// <inheritdoc />
		public bool Equals(EmailAddress other)
		{
			if (ReferenceEquals(other, null))
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			return string.Equals(LocalPart, other.LocalPart, StringComparison.OrdinalIgnoreCase) &&
				   string.Equals(Domain, other.Domain, StringComparison.OrdinalIgnoreCase);
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			return Equals(obj as EmailAddress);
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			unchecked
			{
				return (StringComparer.OrdinalIgnoreCase.GetHashCode(LocalPart) * 397) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(Domain);
			}
		}

		/// <summary>
		/// Compares two addresses by value.
		/// </summary>
		public static bool operator ==(EmailAddress left, EmailAddress right)
		{
			return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
		}

		/// <summary>
		/// Compares two addresses by value.
		/// </summary>
		public static bool operator !=(EmailAddress left, EmailAddress right)
		{
			return !(left == right);
		}

		/// <summary>
		/// Returns <see cref="Address"/>.
		/// </summary>
		public override string ToString()
		{
			return Address;
		}
	}
}
