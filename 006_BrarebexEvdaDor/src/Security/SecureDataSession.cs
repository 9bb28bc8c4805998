/*
 * Encrypts and decrypts blobs through SecureDataService using one fixed state password held for
 * the session's lifetime. No new password is generated per call. Dispose wipes that password, so
 * Dispose should be the last call made on a session.
 */
using System;
using SecurityDriven.Inferno.Extensions;

namespace Brarebex.EvdaDor.Security
{
    /// <summary>
    /// Provides possibility to encrypt/decrypt blobs using the internal passwords
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Sonar Analysis", "", Justification = "")]
    public sealed class SecureDataSession : ISecureDataSession, IDisposable
    {
        private readonly SecureDataService _SecureDataService;
        private readonly byte[] _StatePassword;

        public byte[] Salt { get; }

        /// <inheritdoc />
        public SecureDataSession(SecureDataService secureDataService, byte[] statePassword, byte[] salt)
        {
            _SecureDataService = secureDataService;
            // The array is stored by reference without a copy, so the caller's array is the one
            // that Dispose later clears.
            _StatePassword = statePassword;
            Salt = salt;
        }

        /// <inheritdoc />
        public byte[] EncryptAndSecure(byte[] input)
        {
            // Delegates to the service with the session password. The password is used as given,
            // without any further password generation.
            return _SecureDataService.EncryptAndSecureWithoutPasswordGeneration(input, _StatePassword);
        }

        /// <inheritdoc />
        public byte[] DecryptAndAuthenticate(byte[] input)
        {
            return _SecureDataService.DecryptAndAuthenticateWithoutPasswordGeneration(input, _StatePassword);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Clears the stored password bytes in place. This affects every holder of the same
            // array, including the caller that passed it in.
            _StatePassword.ClearBytes();
        }
    }
}
