using System;

namespace Brarebex.EvdaDor.Portal
{
    /// <summary>
    /// This exception is thrown when a file existed for a user that had not been referenced yet.
    /// </summary>
    public class FileNotPersonalizedException : Exception
    {
        /// <summary>
        /// Creates a instance of the <see cref="FileNotPersonalizedException" /> class.
        /// </summary>
        public FileNotPersonalizedException()
        {
        }
    }
}
