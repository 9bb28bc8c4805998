using Brarebex.Security.Cryptography.Keys;
using System.Security.Cryptography;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Represents encrypted data. This can be output data of the encrypt operation using the <see cref="ICryptographyService"/>. The <see cref="ICryptographyService"/> 
    /// is using this type to pass the data its algorithm as well as its mode to the caller.
    /// </summary>
    /// <typeparam name="T">The type of encrypted data which can be a stream, byte array etc.</typeparam>
    public sealed class EncryptedData<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EncryptedData{T}"/> class.
        /// </summary>
        /// <param name="data">The encrypted data.</param>
        /// <param name="algorithm">The encryption algorithm used to create the encrypted data.</param>
        /// <param name="isAuthenticated">The encryption operation was performed in an authenticated mode.</param>
        /// <param name="padding">The RSA padding which should be used or null</param>
        public EncryptedData(T data, EncryptionAlgorithm algorithm, bool isAuthenticated, RSAEncryptionPaddingMode? padding = null)
        {
            // Data is held as given; for a stream type the instance neither copies nor disposes
            // it, so the caller keeps ownership.
            Data = data;
            Algorithm = algorithm;
            IsAuthenticated = isAuthenticated;
            // A null padding means no RSA padding was specified for this operation; it does not
            // stand for a default mode.
            Padding = padding;
        }

        /// <summary>
        /// Gets the contents of the encrypted data.
        /// </summary>
        /// <value>The encrypted data.</value>
        public T Data { get; }

        /// <summary>
        /// Gets the encryption algorithm used to create the encrypted data.
        /// </summary>
        /// <value>The encryption algorithm..</value>
        public EncryptionAlgorithm Algorithm { get; }

        /// <summary>
        /// Gets a value indicating whether the encryption operation was performed in an authenticated mody.
        /// </summary>
        public bool IsAuthenticated { get; }

        /// <summary>
        /// Gets a value indicating which RSA padding should be used with the specified encryption operation.
        /// </summary>
        public RSAEncryptionPaddingMode? Padding { get; }
    }
}
