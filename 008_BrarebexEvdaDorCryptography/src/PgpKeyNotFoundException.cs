using InfiniTec.Collection.Generic;
using JetBrains.Annotations;
using Brarebex.Collections.Generic;
using Brarebex.EvdaDor.MessageTracking;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Represents an exception that occurs when a PGP public key of a recipient is not found.
    /// </summary>
    [Serializable]
    public class PgpKeyNotFoundException : Exception
    {
        /// <summary>
        /// Gets the recipients for which the PGP keys are missing.
        /// </summary>
        public IEnumerable<RecipientInfo> Recipients { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PgpKeyNotFoundException"/> class.
        /// </summary>
        public PgpKeyNotFoundException()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="PgpKeyNotFoundException"/> class.
        /// </summary>
        /// <param name="recipients">The recipients for which the PGP keys are missing.</param>
        /// <param name="message">The message that describes the error.</param>
        public PgpKeyNotFoundException(IEnumerable<RecipientInfo> recipients, string message)
            : base(message)
        {
            // Recipients is materialised here; passing null is not checked before this call.
            Recipients = recipients.Execute();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PgpKeyNotFoundException"/> class.
        /// </summary>
        /// <param name="recipients">The recipients for which the PGP keys are missing.</param>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If the <paramref name="innerException" /> parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        public PgpKeyNotFoundException(IEnumerable<RecipientInfo> recipients, string message, Exception innerException)
            : base(message, innerException)
        {
            Recipients = recipients.Execute();
        }

        /// <inheritdoc />
        protected PgpKeyNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Recipients is restored as the array written by GetObjectData under the same name.
            Recipients = info.GetValue<RecipientInfo[]>(nameof(Recipients));
        }

        /// <inheritdoc />
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // A materialised array is written because a lazy sequence cannot be serialized.
            info.AddValue(nameof(Recipients), Recipients.ToArray());
        }
    }
}
