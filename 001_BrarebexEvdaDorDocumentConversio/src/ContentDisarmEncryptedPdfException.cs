/*
 * Raised when an encrypted PDF cannot be disarmed, carrying a reason text or a wrapped failure;
 * both internal constructors insert that detail into MessageFormat.
 */
using System;

namespace Brarebex.EvdaDor.DocumentConversion
{
    public class ContentDisarmEncryptedPdfException : Exception
    {
        private const string MessageFormat = "Encrypted PDF could not be disarmed ({0})";

        internal ContentDisarmEncryptedPdfException(string message)
            : base(string.Format(MessageFormat, message))
        {
        }

        internal ContentDisarmEncryptedPdfException(Exception exception)
            : base(string.Format(MessageFormat, exception.Message), exception)
        {
        }
    }
}
