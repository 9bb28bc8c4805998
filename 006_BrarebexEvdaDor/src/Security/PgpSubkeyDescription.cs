using System;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// The description of one key of a PGP key: the primary key or a subkey.
	/// </summary>
	public sealed class PgpSubkeyDescription : IEquatable<PgpSubkeyDescription>
	{
		public PgpSubkeyDescription(PgpKeyAlgorithm type, bool canSign, bool canEncrypt, int keyLength, bool isEnabled, bool isRevoked, string keyId)
		{
			Type = type;
			CanSign = canSign;
			CanEncrypt = canEncrypt;
			KeyLength = keyLength;
			IsEnabled = isEnabled;
			IsRevoked = isRevoked;
			KeyId = keyId;
		}

		public PgpKeyAlgorithm Type { get; }

		public bool CanSign { get; }

		public bool CanEncrypt { get; }

		/// <summary>
		/// Gets the key length in bits.
		/// </summary>
		public int KeyLength { get; }

		/// <summary>
		/// Gets whether the key is not revoked and has a valid signature of the primary key.
		/// </summary>
		public bool IsEnabled { get; }

		public bool IsRevoked { get; }

		/// <summary>
		/// Gets the key id in hexadecimal notation, e.g. A6CA82EF2CF057E2.
		/// </summary>
		public string KeyId { get; }

		public bool Equals(PgpSubkeyDescription other)
		{
			return other != null && Type == other.Type && CanSign == other.CanSign && CanEncrypt == other.CanEncrypt && KeyLength == other.KeyLength
				   && IsEnabled == other.IsEnabled && IsRevoked == other.IsRevoked && string.Equals(KeyId, other.KeyId, StringComparison.OrdinalIgnoreCase);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as PgpSubkeyDescription);
		}

		public override int GetHashCode()
		{
			return StringComparer.OrdinalIgnoreCase.GetHashCode(KeyId ?? string.Empty);
		}
	}
}
