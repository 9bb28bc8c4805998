using System;

namespace Brarebex.EvdaDor.Portal
{
    /// <summary>
    /// This exception is thrown when a file is encountered that still got the quarantine attribute.
    /// </summary>
    public class FileQuarantinedException : Exception
    {
        /// <summary>
        /// Creates a instance of the <see cref="FileQuarantinedException" /> class.
        /// </summary>
        public FileQuarantinedException()
        {
        }
    }
}
