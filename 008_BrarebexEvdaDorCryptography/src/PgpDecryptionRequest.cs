using InfiniTec.Collection.Generic;
using JetBrains.Annotations;
using Brarebex.Net;
using System;
using System.Collections.Generic;
using System.IO;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Represents a PGP decryption request.
    /// </summary>
    public sealed class PgpDecryptionRequest : DecryptionRequest
    {
        /// <summary>
        /// Gets the sender address.
        /// </summary>
        public EmailAddress SenderAddress { get; }

        /// <summary>
        /// Gets the addresses of the recipients.
        /// </summary>
        public IEnumerable<EmailAddress> RecipientAddresses { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PgpDecryptionRequest"/> class.
        /// </summary>
        /// <param name="encryptedMessage">The encrypted message.</param>
        /// <param name="outputStream">The output stream.</param>
        /// <param name="senderAddress">The sender address.</param>
        /// <param name="recipientAddresses">The recipient addresses.</param>
        public PgpDecryptionRequest(Stream encryptedMessage, Stream outputStream, [NotNull] EmailAddress senderAddress, [NotNull] IEnumerable<EmailAddress> recipientAddresses)
            : base(encryptedMessage, outputStream)
        {
            // The stream arguments are handled by the base class; only the address arguments are
            // checked here.
            if (senderAddress is null)
            {
                throw new ArgumentNullException(nameof(senderAddress));
            }

            if (recipientAddresses is null)
            {
                throw new ArgumentNullException(nameof(recipientAddresses));
            }

            SenderAddress = senderAddress;
            // The recipient sequence is materialised once here, so a lazy query is not evaluated
            // again on each enumeration, and later changes to the source do not show through.
            RecipientAddresses = recipientAddresses.Execute();
        }
    }
}
