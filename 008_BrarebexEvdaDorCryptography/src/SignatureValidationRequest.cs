/*
 * Base for signature validation requests: a required signature stream and an optional message
 * stream, both stored as given.
 */
using System;
using System.IO;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Cryptography
{
	public abstract class SignatureValidationRequest
	{
		[CanBeNull]
		public Stream Message { get; }

		[NotNull]
		public Stream Signature { get; }

		protected SignatureValidationRequest([CanBeNull] Stream message, [NotNull] Stream signature)
		{
			// Only the signature is checked here. A null message is allowed, which the enveloped
			// S/MIME form relies on.
			if (signature == null)
			{
				throw new ArgumentNullException(nameof(signature));
			}

			Message = message;
			Signature = signature;
		}
	}
}
