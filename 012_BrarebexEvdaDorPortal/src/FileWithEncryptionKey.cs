using System.Diagnostics.CodeAnalysis;

namespace Brarebex.EvdaDor.Portal
{
    /// <summary>
    /// Represents a file that is specified by its id. It is associated with an encryption key.
    /// </summary>
    public class FileWithEncryptionKey
    {
        /// <summary>
        /// Creates a new instance of the <see cref="FileWithEncryptionKey" /> class.
        /// </summary>
        /// <param name="file"> An instance of the <see cref="LargeFileInfo" /> struct. </param>
        /// <param name="key">A valid encyption key.</param>
        [SuppressMessage("ReSharper", "AssignNullToNotNullAttribute", Justification = "Will be set just over the properties")]
        public FileWithEncryptionKey(LargeFileInfo file, byte[] key)
        {
            // The arguments are stored as given, with no null or length check on the key.
            File = file;
            Key = key;
        }
        
        /// <summary>
        /// Returns a <see cref="LargeFileInfo" /> instance that identifies the file.
        /// </summary>
        public LargeFileInfo File { get; }

        /// <summary>
        /// Returns the decryption key.
        /// </summary>
        public byte[] Key { get; }
    }
}
