/*
 * Abstract base for decryption requests that holds the encrypted input stream and the output
 * stream; neither is checked for null here.
 */
using System.IO;

namespace Brarebex.EvdaDor.Cryptography
{
    public abstract class DecryptionRequest
    {
        public Stream EncryptedMessage { get; }
        public Stream OutputStream { get; }

        protected DecryptionRequest(Stream encryptedMessage, Stream outputStream)
        {
            this.EncryptedMessage = encryptedMessage;
            this.OutputStream = outputStream;
        }
    }
}
