/*
 * S/MIME signature validation request in two forms: an enveloped signed message on its own, or a
 * message plus a detached signature.
 */
using System.IO;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Cryptography
{
	public sealed class SMimeSignatureValidationRequest : SignatureValidationRequest
	{
		/// <summary>
		/// Passes null as the message, so the single stream is stored as Signature and Message
		/// stays null.
		/// </summary>
		public SMimeSignatureValidationRequest([NotNull] Stream envelopedSignedMessage)
			: base(null, envelopedSignedMessage)
		{

		}

		public SMimeSignatureValidationRequest([NotNull] Stream message, [NotNull] Stream detachedSignature)
			: base(message, detachedSignature)
		{
			// The base accepts a null message, so the detached form adds its own check. The base
			// constructor runs first, so a null signature throws before this check.
			if (message == null)
			{
				throw new System.ArgumentNullException(nameof(message));
			}
		}
	}
}
