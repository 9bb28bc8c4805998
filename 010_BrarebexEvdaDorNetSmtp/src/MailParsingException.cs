using System;
using System.Runtime.Serialization;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Net.Smtp
{
    /// <summary>
    /// Abstract base for every mail parsing failure, so callers can catch this one type while only
    /// concrete subclasses are thrown. The Serializable attribute is not inherited, so each
    /// subclass must carry it again and supply its own SerializationInfo constructor chaining to
    /// the protected one here, or deserializing it will fail.
    /// </summary>
    [Serializable]
    [PublicAPI]
    public abstract class MailParsingException : Exception
    {
        #region Constructor

        /// <summary>
        /// Creates a new instance of <see cref="MailParsingException"/>
        /// </summary>
        protected MailParsingException()
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="MailParsingException"/>
        /// </summary>
        /// <param name="message">The message of the exception.</param>
        protected MailParsingException([CanBeNull] string message) : base(message)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="MailParsingException"/>
        /// </summary>
        /// <param name="message">The message of the exception.</param>
        /// <param name="innerException">An inner exception that is linked to this execption.</param>
        protected MailParsingException([CanBeNull] string message, [CanBeNull] Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>Initializes a new instance of the<see cref="MailParsingException" /> class with
        /// serialized data.</summary>
        /// <param name="info">The
        ///     <see cref="T:System.Runtime.Serialization.SerializationInfo" />
        /// that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The
        ///     <see cref="T:System.Runtime.Serialization.StreamingContext" />
        ///  that contains contextual information about the source or destination.</param>
        protected MailParsingException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        #endregion
    }
}
