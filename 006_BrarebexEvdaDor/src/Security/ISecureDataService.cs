using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Security
{
    /// <summary>
    /// Stores and reads data protected with the encryption password (the master secret).
    /// </summary>
    public interface ISecureDataService
    {
        /// <summary>
        /// Raised after the encryption password has changed; the arguments re-protect data of the old password.
        /// </summary>
        event EventHandler<ServiceEncryptionKeyChangedEventArgs> ServiceEncryptionKeyChanged;

        /// <summary>
        /// Returns an HMAC keyed from the encryption password and <paramref name="iv"/>.
        /// </summary>
        HMAC GetHMAC(byte[] iv);

        /// <summary>
        /// Returns an HMAC keyed from the encryption password and a fixed salt.
        /// </summary>
        HMAC GetHMAC();

        /// <summary>
        /// Returns the encryption password.
        /// </summary>
        string GetEncryptionPassword();

        /// <summary>
        /// Exports the certificate with its private key as PFX protected by the encryption password.
        /// </summary>
        byte[] Protect(X509Certificate2 certificate);

        /// <summary>
        /// Reads a certificate exported by <see cref="Protect(X509Certificate2)"/>.
        /// </summary>
        X509Certificate2 UnprotectCertificate(byte[] buffer, X509KeyStorageFlags keyStorageFlags);

        /// <summary>
        /// Encrypts a buffer with a key derived from the encryption password.
        /// </summary>
        byte[] Protect([NotNull] byte[] input);

        /// <summary>
        /// Encrypts the UTF-8 bytes of a string with a key derived from the encryption password.
        /// </summary>
        byte[] Protect([NotNull] string input);

        /// <summary>
        /// Encrypts and authenticates <paramref name="input"/> with a key derived from the encryption password and <paramref name="salt"/>.
        /// </summary>
        byte[] EncryptAndSecure(byte[] input, byte[] salt);

        /// <summary>
        /// Checks and decrypts data made by <see cref="EncryptAndSecure"/> with the same <paramref name="salt"/>.
        /// </summary>
        byte[] DecryptAndAuthenticate(byte[] input, byte[] salt);

        /// <summary>
        /// Decrypts a buffer made by <see cref="Protect(byte[])"/>, with <paramref name="recoveryPassword"/> if one is given.
        /// </summary>
        [CanBeNull]
        byte[] UnprotectBuffer([NotNull] byte[] buffer, string recoveryPassword = null);

        /// <summary>
        /// Creates a session that encrypts and decrypts with one key derived from the encryption password and <paramref name="salt"/>.
        /// </summary>
        ISecureDataSession CreateSecureDataSession(byte[] salt);

        /// <summary>
        /// Decrypts a string made by <see cref="Protect(string)"/>, with <paramref name="recoveryPassword"/> if one is given.
        /// </summary>
        [CanBeNull]
        string UnprotectString([NotNull] byte[] buffer, string recoveryPassword = null);

        /// <summary>
        /// Runs <paramref name="action"/> with the encryption password to protect data.
        /// </summary>
        TResult Protect<TResult>(Func<string, TResult> action);

        /// <summary>
        /// Runs <paramref name="action"/> with the encryption password to unprotect data.
        /// </summary>
        TResult Unprotect<TResult>(Func<string, TResult> action);
    }
}
