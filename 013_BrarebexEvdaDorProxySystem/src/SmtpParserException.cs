using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Brarebex.EvdaDor.ProxySystem
{
    /// <summary> 
    /// Repräsentiert einen SMTP-Fehler.
    /// </summary>
    [Serializable]
    public abstract class SmtpParserException : Exception
    {
        /// <summary>
        /// Gets the SMTP Reply to use instead of a default internal server error.
        /// </summary>
        internal abstract SmtpReply SmtpReply { get; }

        /// <summary>
        /// Gets a value indicating whether the connection should be delayed before returning an error to it.
        /// </summary>
        internal virtual bool TarpitConnection => true;

        /// <summary>
        /// Initializes a new instance of the <see cref="SmtpParserException"/> class.
        /// </summary>
        protected SmtpParserException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmtpParserException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        protected SmtpParserException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmtpParserException"/> class with a specified error message 
        /// and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If the innerException 
        /// parameter is not null, the current exception is raised in a catch block that handles 
        /// the inner exception.</param>
        protected SmtpParserException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmtpParserException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        protected SmtpParserException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
