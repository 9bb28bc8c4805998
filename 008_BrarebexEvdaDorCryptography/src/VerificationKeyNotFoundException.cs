using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Brarebex.EvdaDor.MessageTracking;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Ausnahme die geworfen wird, wenn bei der Bestimmung der Schlüssel für eine Verifikationsoperation kein passender Schlüssel gefunden wird.
    /// </summary>
    [Serializable]
    public sealed class VerificationKeyNotFoundException : PgpKeyNotFoundException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VerificationKeyNotFoundException"/> class.
        /// </summary>
        public VerificationKeyNotFoundException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VerificationKeyNotFoundException"/> class.
        /// </summary>
        /// <param name="recipients">The recipients.</param>
        /// <param name="message">The message.</param>
        public VerificationKeyNotFoundException(IEnumerable<RecipientInfo> recipients, string message)
            : base(recipients, message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VerificationKeyNotFoundException"/> class.
        /// </summary>
        /// <param name="recipients">The recipients.</param>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public VerificationKeyNotFoundException(IEnumerable<RecipientInfo> recipients, string message, Exception innerException)
            : base(recipients, message, innerException)
        {
        }

        /// <summary>
        /// Deserialization finds this constructor through reflection, so it must stay although
        /// nothing here calls it. Without it, rebuilding the exception, for example across an app
        /// domain boundary, throws a SerializationException. It can be private because the class is
        /// sealed, so no subclass needs to chain to it.
        /// </summary>
        private VerificationKeyNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
