/*
 * Pairs a SymmetricEncryption tracking record with a MIME type string for
 * ISymmetricEncryptionModule.Encrypt; both values are stored as passed.
 */
using JetBrains.Annotations;

using Brarebex.EvdaDor.MessageTracking;

namespace Brarebex.EvdaDor.Cryptography
{
	public sealed class SymmetricEncryptionResult
	{
		[NotNull]
		public SymmetricEncryption Result { get; }

		[NotNull]
		public string MimeType { get; }

		public SymmetricEncryptionResult([NotNull] SymmetricEncryption result, [NotNull] string mimeType)
		{
			Result = result;
			MimeType = mimeType;
		}
	}
}
