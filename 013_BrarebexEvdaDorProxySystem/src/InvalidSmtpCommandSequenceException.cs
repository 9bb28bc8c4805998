using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Brarebex.EvdaDor.ProxySystem
{
    /// <summary>
    /// Repräsentiert einen Fehler, der durch eine Falsche Sequenz an SMTP Kommandos hervorgerufen wird.
    /// </summary>
    [Serializable]
    public sealed class InvalidSmtpCommandSequenceException : SmtpParserException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidSmtpCommandSequenceException"/> class.
        /// </summary>
        public InvalidSmtpCommandSequenceException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidSmtpCommandSequenceException"/> class with a specified 
        /// error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public InvalidSmtpCommandSequenceException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidSmtpCommandSequenceException"/> class with a specified 
        /// error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If the innerException 
        /// parameter is not null, the current exception is raised in a catch block that handles the inner exception.
        /// </param>
        public InvalidSmtpCommandSequenceException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="InvalidSmtpCommandSequenceException"/> class with serialized
        /// data.
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        private InvalidSmtpCommandSequenceException(SerializationInfo info, StreamingContext context)
            : base (info, context)
        {
        }

        /// <summary>
        /// Not overriding TarpitConnection keeps the base default of true, so every out-of-order
        /// command delays the connection before this reply goes out. Override it here to answer
        /// such clients without delay.
        /// </summary>
        internal override SmtpReply SmtpReply
        {
            // Every instance maps to the same reply, whatever message or inner exception it
            // carries. A sequence error that needs a different reply needs its own
            // SmtpParserException subclass, since this one is sealed.
            get { return SmtpReply.BadSequence; }
        }
    }
}
