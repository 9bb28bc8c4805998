using System;

namespace Brarebex.EvdaDor.Security.Cryptography
{
	/// <summary>
	/// The operation a key is looked up for. The bits are those of <see cref="ValidKeyOperations" />.
	/// </summary>
	/// <remarks>
	/// The -ing names are aliases with the same values.
	/// </remarks>
	[Flags]
	public enum KeyOperation
	{
		/// <summary>
		/// Signing a message.
		/// </summary>
		Sign = 1,

		/// <summary>
		/// Encrypting a message.
		/// </summary>
		Encrypt = 2,

		/// <summary>
		/// Encrypting a message for a recipient and signing it.
		/// </summary>
		EncryptAndSign = Sign | Encrypt,

		/// <summary>
		/// Same as <see cref="Sign" />.
		/// </summary>
		Signing = Sign,

		/// <summary>
		/// Same as <see cref="Encrypt" />.
		/// </summary>
		Encryption = Encrypt
	}
}
