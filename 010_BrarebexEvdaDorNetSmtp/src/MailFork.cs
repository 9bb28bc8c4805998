using System.Collections.Generic;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Net.Smtp
{
    /// <summary>
    /// Represents a single fork of a mail with its own envelope.
    /// </summary>
    public sealed class MailFork : IMailFork
    {
        /// <summary>
        /// Gets the envelope for the current context.
        /// </summary>
        public Envelope Envelope { get; }

        /// <summary>
        /// Gets the mail part for the current context.
        /// </summary>
        public Mail Mail { get; }

        /// <summary>
        /// On what facilities the fork was secured.
        /// </summary>
        public CryptographicStatus CryptographicStatus { get; }

        /// <summary>
        /// Whether the message needs to be encrypted.
        /// </summary>
        public CryptographicStatus RequestedCryptographicStatus { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MailFork" /> class.
        /// </summary>
        /// <param name="envelope">The envelope of the fork.</param>
        /// <param name="mail">The mail part for the fork.</param>
        /// <param name="cryptographicStatus">On what facilities the fork was secured.</param>
        /// <param name="requestedCryptographicStatus">On what facilities the fork should be secured.</param>
        public MailFork(Envelope envelope, Mail mail, CryptographicStatus cryptographicStatus = CryptographicStatus.None, CryptographicStatus requestedCryptographicStatus = CryptographicStatus.None)
        {
            Envelope = envelope;
            Mail = mail;
            CryptographicStatus = cryptographicStatus;
            RequestedCryptographicStatus = requestedCryptographicStatus;
        }

        /// <summary>
        /// Clones the fork with other recipients.
        /// </summary>
        /// <param name="recipients">Recipients that should be used for sending.</param>
        /// <returns>A fork for the transfer.</returns>
        public MailFork ForkForRecipients(IEnumerable<Recipient> recipients)
        {
            // Sender and crypto statuses are kept and the mail is deep-cloned, so the new fork
            // never shares its mail with this one. Mail must not be null here.
            return new MailFork(new Envelope(Envelope.Sender, recipients), (Mail)Mail.DeepClone(), CryptographicStatus, RequestedCryptographicStatus);
        }

        /// <summary>
        /// Returns a <see cref="MailFork"/> whose status is updated with <see cref="CryptographicStatus"/> <paramref name="newStatus"/>.
        /// </summary>
        /// <param name="newStatus">The new <see cref="CryptographicStatus"/>.</param>
        /// <returns>The <see cref="MailFork"/> with proper <see cref="CryptographicStatus"/>.</returns>
        [Pure]
        public MailFork UpdateCryptographicStatus(CryptographicStatus newStatus)
        {
            // The new status is ORed with the old one, so flags are only ever added. Example:
            // Signed | Encrypted keeps both. The requested status resets to None, and Envelope and
            // Mail are shared, not cloned.
            return new MailFork(Envelope, Mail, CryptographicStatus | newStatus, CryptographicStatus.None);
        }

        /// <summary>
        /// Marks the fork to be encrypted later on.
        /// </summary>
        public void RequireEncryption()
        {
            // Adds the Encrypted flag without clearing any other requested flags. Calling it twice
            // has the same effect as once.
            RequestedCryptographicStatus |= CryptographicStatus.Encrypted;
        }

        /// <summary>
        /// Clone the <see cref="MailFork"/>.
        /// </summary>
        /// <returns>The clone of the <see cref="MailFork"/>.</returns>
        [Pure]
        public MailFork Clone()
        {
            // RequestedCryptographicStatus is not passed, so the clone's requested status is None.
            return new MailFork(Envelope.Clone(), (Mail)Mail?.DeepClone(), CryptographicStatus);
        }
    }
}
