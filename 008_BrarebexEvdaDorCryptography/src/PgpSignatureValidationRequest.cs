using JetBrains.Annotations;
using Brarebex.Net;
using Brarebex.EvdaDor.MessageTracking;
using System;
using System.IO;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Represents a PGP validation request.
    /// </summary>
    public sealed class PgpSignatureValidationRequest : SignatureValidationRequest
    {
        /// <summary>
        /// Gets the sender.
        /// </summary>
        public EmailAddress Sender { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PgpSignatureValidationRequest"/> class.
        /// </summary>
        /// <param name="message">A stream containing the message that was signed.</param>
        /// <param name="signature">The signature to verify.</param>
        /// <param name="sender">The sender.</param>
        public PgpSignatureValidationRequest([NotNull] Stream message, [NotNull] Stream signature, [NotNull] EmailAddress sender)
            : base(message, signature)
        {
            // The signature stream is not checked here.
            if (message is null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            if (sender is null)
            {
                throw new ArgumentNullException(nameof(sender));
            }

            // The sender is kept so the signer's key can be matched to the address.
            Sender = sender;
        }
    }
}
