namespace Brarebex.EvdaDor.Security
{
    /// <summary>
    /// Encrypts and decrypts blobs with one key derived from the encryption password and <see cref="Salt"/>.
    /// </summary>
    public interface ISecureDataSession
    {
        /// <summary>
        /// The salt the session key was derived with.
        /// </summary>
        byte[] Salt { get; }

        /// <summary>
        /// Encrypts and authenticates <paramref name="input"/>.
        /// </summary>
        byte[] EncryptAndSecure(byte[] input);

        /// <summary>
        /// Checks and decrypts data made by <see cref="EncryptAndSecure"/>.
        /// </summary>
        byte[] DecryptAndAuthenticate(byte[] input);
    }
}
