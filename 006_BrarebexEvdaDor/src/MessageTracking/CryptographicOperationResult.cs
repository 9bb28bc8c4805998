using System;

namespace Brarebex.EvdaDor.MessageTracking
{
	/// <summary>
	/// Base class of the results of cryptographic operations (signature validation, encryption,
	/// decryption) that are recorded in the message track of a mail.
	/// </summary>
	[Serializable]
	public abstract class CryptographicOperationResult
	{
	}
}
