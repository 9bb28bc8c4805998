/*
 * Identifies a key by an email address and a thumbprint, with value equality that ignores
 * thumbprint case; hashing and both operators follow the same rule.
 */
using System;

using Brarebex.Net;

namespace Brarebex.EvdaDor.Security.Cryptography
{
	[Serializable]
	public sealed class KeyIdentifier : IEquatable<KeyIdentifier>
	{
		public EmailAddress Address { get; }
		public string Thumbprint { get; }
		public KeyIdentifier(EmailAddress address, string thumbprint)
		{
			Address = address;
			Thumbprint = thumbprint;
		}

		public bool Equals(KeyIdentifier other)
		{
			if (other == null)
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			// Address comparison uses EmailAddress's own Equals; thumbprints "AB12" and "ab12"
			// match.
			return Equals(Address, other.Address) && string.Equals(Thumbprint, other.Thumbprint, StringComparison.OrdinalIgnoreCase);
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			return obj is KeyIdentifier && Equals((KeyIdentifier)obj);
		}

		public override int GetHashCode()
		{
			// Hashing the thumbprint with the same case-insensitive comparer keeps equal instances
			// on equal hashes.
			return ((Address?.GetHashCode() ?? 0) * 397) ^ (Thumbprint != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(Thumbprint) : 0);
		}

		public static bool operator ==(KeyIdentifier left, KeyIdentifier right)
		{
			// Resolves to static object.Equals, which handles nulls before calling the instance
			// Equals.
			return Equals(left, right);
		}

		public static bool operator !=(KeyIdentifier left, KeyIdentifier right)
		{
			return !Equals(left, right);
		}
	}
}
