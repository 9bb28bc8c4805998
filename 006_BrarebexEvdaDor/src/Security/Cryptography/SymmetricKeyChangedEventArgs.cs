using System;

using JetBrains.Annotations;

using Brarebex.Net;

namespace Brarebex.EvdaDor.Security.Cryptography
{
    /// <summary>
    /// Raised when the symmetric encryption password of a partner has been set or removed.
    /// </summary>
    public sealed class SymmetricKeyChangedEventArgs : EventArgs
    {
        public SymmetricKeyChangedEventArgs([NotNull] EmailAddress address, bool hasPassword)
        {
            Address = address ?? throw new ArgumentNullException(nameof(address));
            HasPassword = hasPassword;
        }

        /// <summary>
        /// The partner address, "*" as local part for a whole domain.
        /// </summary>
        public EmailAddress Address { get; }

        /// <summary>
        /// Whether the partner has a password now.
        /// </summary>
        public bool HasPassword { get; }
    }
}
