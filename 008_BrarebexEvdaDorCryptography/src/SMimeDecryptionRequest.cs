using System.IO;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Represents an S/MIME decryption request.
    /// </summary>
    public class SMimeDecryptionRequest : DecryptionRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SMimeDecryptionRequest"/> class.
        /// </summary>
        /// <param name="encryptedMessage">The S/MIME encrypted message.</param>
        /// <param name="outputStream">Stream to write the decrypted message to.</param>
        public SMimeDecryptionRequest(Stream encryptedMessage, Stream outputStream)
            : base(encryptedMessage, outputStream)
        { }
    }
}
