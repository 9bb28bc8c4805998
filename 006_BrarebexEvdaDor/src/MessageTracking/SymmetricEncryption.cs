using System;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.MessageTracking
{
	/// <summary>
	/// Records that content of a mail was encrypted with a shared secret (a password) instead of
	/// the recipient's key.
	/// </summary>
	[Serializable]
	public sealed class SymmetricEncryption : CryptographicOperationResult
	{
		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="method">The encryption method, e.g. "PDF" or "ZIP AES-256".</param>
		/// <param name="fileName">The name of the encrypted file, or null when the whole mail was encrypted.</param>
		public SymmetricEncryption([NotNull] string method, [CanBeNull] string fileName)
		{
			Method = method ?? throw new ArgumentNullException(nameof(method));
			FileName = fileName;
		}

		[NotNull]
		public string Method { get; }

		[CanBeNull]
		public string FileName { get; }
	}
}
