/*
 * Signals an SMTP command the parser could not accept, keeps the offending command text, and maps
 * the error to the CommandNotImplemented reply through the SmtpReply override. The command text
 * survives serialization under the key InvalidCommand: GetObjectData writes it and the private
 * serialization constructor reads it back.
 */
using System;
using System.Runtime.Serialization;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.ProxySystem
{
    [Serializable]
    public sealed class InvalidSmtpCommandException : SmtpParserException
    {
        [CanBeNull]
        public string InvalidCommand => _InvalidCommand;

        [CanBeNull]
        private readonly string _InvalidCommand;

        public override void GetObjectData([NotNull] SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("InvalidCommand", _InvalidCommand);
        }

        /// <summary>
        /// Leaves InvalidCommand null.
        /// </summary>
        public InvalidSmtpCommandException()
        {
        }

        public InvalidSmtpCommandException(string invalidCommand, string message) : base(message)
        {
            _InvalidCommand = invalidCommand;
        }

        public InvalidSmtpCommandException(string invalidCommand, string message, Exception innerException) : base(message, innerException)
        {
            _InvalidCommand = invalidCommand;
        }

        /// <summary>
        /// The key must match the one written in GetObjectData, or the command text is lost on
        /// deserialization.
        /// </summary>
        private InvalidSmtpCommandException([NotNull] SerializationInfo info, StreamingContext context) : base(info, context)
        {
            _InvalidCommand = info.GetString("InvalidCommand");
        }

        internal override SmtpReply SmtpReply => SmtpReply.CommandNotImplemented;
    }
}
