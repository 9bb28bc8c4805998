using System;
using System.IO;

namespace Brarebex.EvdaDor.Portal.FileSynchronization
{
    /// <summary>
    /// Represents a <see cref="FileNotFoundException"/> that occurres in connection to reading a file
    /// from a remote Web Portal.
    /// </summary>
    internal class RemoteFileNotFoundException : FileNotFoundException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RemoteFileNotFoundException"/> class.
        /// </summary>
        /// <param name="remoteUrl">Remote file URL that could not be found.</param>
        public RemoteFileNotFoundException(Uri remoteUrl)
            : base("File not found on remote Web Portal", remoteUrl.AbsolutePath)
        { }
    }
}
