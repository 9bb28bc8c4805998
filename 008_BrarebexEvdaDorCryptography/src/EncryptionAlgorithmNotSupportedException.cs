using System;
using System.Runtime.Serialization;
using Brarebex.Collections.Generic;
using Brarebex.Security.Cryptography.Keys;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// The exception that is thrown when a specified encryption algorithm is not supported.
    /// </summary>
    /// <seealso cref="Brarebex.Security.Cryptography.Keys.EncryptionAlgorithm"/>
    [Serializable]
    public sealed class EncryptionAlgorithmNotSupportedException : Exception
    {
        /// <summary>
        /// Gets the encryption algorithm that caused the exception.
        /// </summary>
        public EncryptionAlgorithm EncryptionAlgorithm { get; }


        /// <summary>
        /// Sets the <see cref="SerializationInfo"/> object with the parameter property values and additional exception information.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that contains contextual information about the source or destination.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that indicates the source or destination for this Stream.</param>
        /// <exception cref="ArgumentNullException">A <see langword="null" /> reference parameter was passed to the method.</exception>
        public override void GetObjectData([NotNull] SerializationInfo info, StreamingContext context)
        {
            // The base data is written first so that the standard exception fields are present
            // before the extra algorithm value is added.
            base.GetObjectData(info, context);

            // The key must stay equal to the one read in the deserialization constructor, or
            // round-tripping loses the algorithm.
            info.AddValue(nameof(EncryptionAlgorithm), EncryptionAlgorithm);
        }

        /// <summary>Initializes a new instance of the <see cref="EncryptionAlgorithmNotSupportedException"/> class with its message string set to a default message and the <see cref="EncryptionAlgorithm"/> property uninitialized.</summary>
        public EncryptionAlgorithmNotSupportedException()
        { }

        /// <summary>Initializes a new instance of the <see cref="EncryptionAlgorithmNotSupportedException"/> class with a specified error message and the <see cref="EncryptionAlgorithm"/>.</summary>
        /// <param name="encryptionAlgorithm">The encryption algorithm that caused the exception.</param>
        /// <param name="message">A message that describes the error.</param>
        public EncryptionAlgorithmNotSupportedException(EncryptionAlgorithm encryptionAlgorithm, string message)
            : base(message)
        {
            // The algorithm is kept so that handlers can see which value was rejected without
            // parsing the message.
            EncryptionAlgorithm = encryptionAlgorithm;
        }

        /// <summary>Initializes a new instance of the <see cref="EncryptionAlgorithmNotSupportedException" /> class with a specified error message, the <see cref="EncryptionAlgorithm"/> and a reference to the inner exception that is the cause of this exception.</summary>
        /// <param name="encryptionAlgorithm">The encryption algorithm that caused the exception.</param>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If the <paramref name="innerException" /> parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        /// <exception cref="T:System.ArgumentException">The inner exception reference is not nullable and no inner exception was specified.</exception>
        public EncryptionAlgorithmNotSupportedException(EncryptionAlgorithm encryptionAlgorithm, string message, Exception innerException) 
            : base(message, innerException)
        {
            EncryptionAlgorithm = encryptionAlgorithm;
        }

        /// <summary>Initializes a new instance of the <see cref="EncryptionAlgorithmNotSupportedException" /> class with serialized data.</summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        /// <exception cref="ArgumentNullException"><paramref name="info"/> is <see langword="null" />.</exception>
        /// <exception cref="SerializationException">The exception could not be deserialized correctly.</exception>
        private EncryptionAlgorithmNotSupportedException([NotNull] SerializationInfo info, StreamingContext context) 
            : base(info, context)
        {
            // This reads the value written by GetObjectData under the same name; a payload without
            // it fails to deserialize.
            EncryptionAlgorithm = info.GetValue<EncryptionAlgorithm>(nameof(EncryptionAlgorithm));
        }
    }
}
