using System;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Security
{
    /// <summary>
    /// Raised when the encryption password has changed: converts data protected with the old password.
    /// </summary>
    public sealed class ServiceEncryptionKeyChangedEventArgs : EventArgs
    {
        private readonly Func<byte[], byte[]> _TranscodeString;
        private readonly Func<byte[], byte[]> _TranscodeBuffer;
        private readonly Func<byte[], byte[], byte[]> _DecryptAndAuthenticate;

        public ServiceEncryptionKeyChangedEventArgs([NotNull] Func<byte[], byte[]> transcodeString, [NotNull] Func<byte[], byte[]> transcodeBuffer, [NotNull] Func<byte[], byte[], byte[]> decryptAndAuthenticate)
        {
            _TranscodeString = transcodeString ?? throw new ArgumentNullException(nameof(transcodeString));
            _TranscodeBuffer = transcodeBuffer ?? throw new ArgumentNullException(nameof(transcodeBuffer));
            _DecryptAndAuthenticate = decryptAndAuthenticate ?? throw new ArgumentNullException(nameof(decryptAndAuthenticate));
        }

        /// <summary>
        /// Returns a protected string re-protected with the new password.
        /// </summary>
        public byte[] TranscodeString(byte[] buffer) => _TranscodeString(buffer);

        /// <summary>
        /// Returns a protected buffer re-protected with the new password.
        /// </summary>
        public byte[] TranscodeBuffer(byte[] buffer) => _TranscodeBuffer(buffer);

        /// <summary>
        /// Decrypts data that was encrypted and secured with the old password and <paramref name="salt"/>.
        /// </summary>
        public byte[] DecryptAndAuthenticate(byte[] input, byte[] salt) => _DecryptAndAuthenticate(input, salt);
    }
}
