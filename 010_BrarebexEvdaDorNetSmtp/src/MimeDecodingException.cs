using System;
using System.Runtime.Serialization;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Net.Smtp
{
    /// <summary>
    /// Sealed, so its serialization constructor can be private; the runtime still finds it by
    /// reflection when deserializing. It declares no fields of its own, so all state travels
    /// through the base Exception data and no GetObjectData override is needed. The parameterless
    /// constructor passes a fixed default text, so Message is not null there.
    /// </summary>
    [Serializable]
    [PublicAPI]
    public sealed class MimeDecodingException : MailParsingException
    {
        #region Constructor

        /// <summary>
        /// Creates a new instance of <see cref="MimeDecodingException"/>
        /// </summary>
        public MimeDecodingException() : this("An email could not be parsed.")
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="MimeDecodingException"/>
        /// </summary>
        /// <param name="message">The message of the exception.</param>
        public MimeDecodingException([CanBeNull] string message) : base(message)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="MimeDecodingException"/>
        /// </summary>
        /// <param name="message">The message of the exception.</param>
        /// <param name="innerException">An inner exception that is linked to this execption.</param>
        public MimeDecodingException([CanBeNull] string message, [CanBeNull] Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>Initializes a new instance of the<see cref="MimeDecodingException" /> class with
        /// serialized data.</summary>
        /// <param name="info">The
        ///     <see cref="T:System.Runtime.Serialization.SerializationInfo" />
        /// that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The
        ///     <see cref="T:System.Runtime.Serialization.StreamingContext" />
        ///  that contains contextual information about the source or destination.</param>
        private MimeDecodingException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #endregion
    }
}
