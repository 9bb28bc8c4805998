using System;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.ProxySystem
{
    /// <inheritdoc />
    [PublicAPI, Serializable]
    public sealed class HeloDomainMissingException : SmtpParserException
    {
        /// <inheritdoc />
        public HeloDomainMissingException(string message)
            : base(message)
        {
        }

        /// <inheritdoc />
        public HeloDomainMissingException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <inheritdoc />
        private HeloDomainMissingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <inheritdoc />
        internal override SmtpReply SmtpReply => SmtpReply.HeloDomainMissing;
    }
}
