using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using InfiniTec;
using InfiniTec.Diagnostics;
using InfiniTec.Threading;

using JetBrains.Annotations;

using Brarebex.Configuration;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Replication;

using SecurityDriven.Inferno;
using SecurityDriven.Inferno.Kdf;

using Unity;

namespace Brarebex.EvdaDor.Security
{
    /// <summary>
    /// This service stores and reads data protected with a secret key.
    /// </summary>
    [UsedImplicitly]
    public sealed class SecureDataService : ISecureDataService
    {
        private readonly SecureDataServiceConfigurationSection _Configuration;

        private readonly Trace _Trace = new Trace("Brarebex.EvdaDor.Security.SecureDataService");

        private readonly IReplicationService _ReplicationService;

        public event EventHandler<ServiceEncryptionKeyChangedEventArgs> ServiceEncryptionKeyChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="SecureDataService"/> class.
        /// </summary>
        /// <param name="replicationService">The replication service required to replicate new keys.</param>
        /// <param name="configurationService">The configuration service required for loading and saving the configuration.</param>
        /// <param name="diagnosticsService">The diagnostics service required for registering tracing categories.</param>
        public SecureDataService([CanBeNull, OptionalDependency] IReplicationService replicationService, [NotNull] IConfigurationManager configurationService, [NotNull] IDiagnosticsService diagnosticsService)
        {
            if (configurationService == null)
            {
                throw new ArgumentNullException(nameof(configurationService));
            }

            if (diagnosticsService == null)
            {
                throw new ArgumentNullException(nameof(diagnosticsService));
            }

            _ReplicationService = replicationService;
            diagnosticsService.RegisterTraceCategory("Data security", _Trace);

            // Reuses the stored section when present; Create only runs on first start, so an
            // existing password is never replaced here.
            _Configuration = SecureDataServiceConfigurationSection.Open(configurationService) ??
                             SecureDataServiceConfigurationSection.Create(configurationService);

            if (replicationService != null)
            {
                // Each incoming password artifact flows into ProcessPasswordUpdate, and every
                // newly added partner is sent the current password straight away.
                replicationService.SubscribeTo<SetCertificateEncryptionPasswordReplicationArtifact>(ProcessPasswordUpdate).ReplicationPartnerAdded += OnReplicationPartnerAdded;

                // Sends the password again two minutes after start, so partners that missed the
                // initial change still receive it; other roles do nothing here.
                Dispatcher.RegisterCallback(TimeSpan.FromMinutes(2), () =>
                {
                    ReplicatePasswordIfOnIntranetRole(_ReplicationService.Replicate);
                });
            }
        }

        /// <summary>
        /// Returns an HMAC calculator that is secured with a random key derivated from
        /// the encryption password.
        /// </summary>
        /// <returns>
        /// A <see cref="HMAC"/>.
        /// </returns>
        public HMAC GetHMAC(byte[] iv)
        {
            if (iv == null)
            {
                throw new ArgumentNullException(nameof(iv));
            }

            // The key comes from the caller's IV as salt with 1024 rounds, so the same IV and
            // password must be given again to verify a checksum.
            return new HMACSHA1(new Rfc2898DeriveBytes(_Configuration.EncryptionSettings.Password ?? string.Empty, iv, 1024).GetBytes(32));
        }

        /// <summary>
        /// Returns an HMAC calculator that is secured with a random key derivated from
        /// the encryption password.
        /// </summary>
        /// <returns>
        /// A <see cref="HMAC"/>.
        /// </returns>
        public HMAC GetHMAC()
        {
            // Uses the fixed _Salt with 4096 rounds, so every call with the same password yields
            // the same key and checksums stay comparable across restarts.
            return new HMACSHA1(new Rfc2898DeriveBytes(_Configuration.EncryptionSettings.Password ?? string.Empty, _Salt.ToByteArray(), 4096).GetBytes(32));
        }

        /// <summary>
        /// Changes the password used for decrypting and encrypting data.
        /// </summary>
        /// <param name="password">The new password.</param>
        public void ChangeEncryptionPassword(string password)
        {
            using (TraceOperation operation = _Trace.StartOperation("Changing encryption password"))
            {
                // An empty password is rejected because ReplicatePasswordIfOnIntranetRole and the
                // artifact never pass one on.
                if (password.IsNullOrEmpty())
                {
                    throw new ArgumentNullException(nameof(password));
                }

                string oldPassword = _Configuration.EncryptionSettings.Password;

                // Comparison is ordinal, so an unchanged password skips both replication and the
                // change event.
                if (oldPassword == password)
                {
                    _Trace.Verbose("Password has not changed. Aborting.");
                    return;
                }

                _Trace.Verbose("Password has changed.");

                // The new password is stored before the event is raised, so handlers decrypt with
                // oldPassword and re-encrypt with the new one.
                _Configuration.EncryptionSettings.Password = password;

                // Only the intranet role sends the password; other roles receive it through
                // ProcessPasswordUpdate and must not send it back.
                if (ServiceManagement.CurrentRole == EvdaDorRoles.Intranet && password.IsNotNullOrEmpty())
                {
                    _Trace.Verbose("Replicating password to other roles.");

                    // ReSharper disable once ConditionIsAlwaysTrueOrFalse - When tests are run this might be null
                    // ReSharper disable once HeuristicUnreachableCode
                    if (_ReplicationService != null)
                    {
                        ReplicatePasswordIfOnIntranetRole(_ReplicationService.Replicate);
                    }
                }

                try
                {
                    _Trace.Verbose("Notifying other services of changed password.");

                    // Each handler gets converters bound to oldPassword: string and buffer data
                    // are re-protected with the current password, and session data is decrypted
                    // with a key derived from the salt and oldPassword.
                    ServiceEncryptionKeyChanged.Raise(this,
                                                      new ServiceEncryptionKeyChangedEventArgs(
                                                          buffer => TranscodeString(buffer, oldPassword),
                                                          buffer => TranscodeBuffer(buffer, oldPassword),
                                                          (input, salt) =>
                                                              DecryptAndAuthenticateWithoutPasswordGeneration(input,
                                                                                                              GetStatePassword(salt, oldPassword))));
                }
                catch (Exception exception)
                {
                    _Trace.ExceptionAsError(4224, exception, "An attempt to change the encryption password for sensitive data failed. Error: {0}", exception.Message);
                    // A failing handler rolls back the local password, but any replication already
                    // sent above is not undone.
                    _Configuration.EncryptionSettings.Password = oldPassword;
                    throw;
                }
            }
        }

        /// <inheritdoc />
        public string GetEncryptionPassword()
        {
            return _Configuration.EncryptionSettings.Password;
        }

        /// <summary>
        /// Protects the provided certificate using the encryption password.
        /// </summary>
        /// <param name="certificate">The certificate to protect.</param>
        /// <returns>The protected certificate as byte array.</returns>
        public byte[] Protect(X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException(nameof(certificate));
            }

            // A null password exports with an empty PFX password, which matches the empty-password
            // retry in UnprotectCertificate.
            return certificate.Export(X509ContentType.Pfx, _Configuration.EncryptionSettings.Password ?? string.Empty);
        }

        /// <summary>
        /// Decrypts a certificate using the encryption password.
        /// </summary>
        /// <param name="buffer">The protected certificate as byte array.</param>
        /// <param name="keyStorageFlags">The key storage flags.</param>
        /// <returns>The decrypted certificate.</returns>
        public X509Certificate2 UnprotectCertificate(byte[] buffer, X509KeyStorageFlags keyStorageFlags)
        {
            try
            {
                // Only an authentication failure triggers the empty-password retry; any other
                // error propagates.
                return new X509Certificate2(buffer, _Configuration.EncryptionSettings.Password ?? string.Empty, keyStorageFlags);
            }
            catch (CryptographicException e) when (e.GetCryptographicError() == CryptographicError.AuthenticationFailed)
            {
                // Retry with an empty password
                return new X509Certificate2(buffer, string.Empty, keyStorageFlags);
            }
        }

        /// <summary>
        /// Protects a buffer using the encyption password and AES. The password will be stretched using a
        /// Rfc2898DeriveBytes object.
        /// </summary>
        /// <param name="input">The buffer to protect.</param>
        /// <returns>The protected buffer.</returns>
        public byte[] Protect([NotNull] byte[] input)
        {
            using (Aes cryptoAlgorithm = Aes.Create())
            {
                // The random AES IV also serves as the PBKDF2 salt, so each call derives a fresh
                // 256-bit key from the password.
                using (var key = new Rfc2898DeriveBytes(_Configuration.EncryptionSettings.Password ?? string.Empty, cryptoAlgorithm.IV, 1024))
                {
                    cryptoAlgorithm.Key = key.GetBytes(32);

                    using (ICryptoTransform encryptor = cryptoAlgorithm.CreateEncryptor())
                    {
                        byte[] buffer = encryptor.TransformFinalBlock(input, 0, input.Length);

                        var memoryStream = new MemoryStream();
                        var writer = new BinaryWriter(memoryStream);

                        // Output layout is the 16-byte IV followed by the ciphertext;
                        // UnprotectInternal reads the first 16 bytes back as IV and salt. For
                        // example, 20 input bytes pad to 32, giving 48 bytes.
                        memoryStream.Write(cryptoAlgorithm.IV, 0, cryptoAlgorithm.IV.Length);
                        memoryStream.Write(buffer, 0, buffer.Length);

                        writer.Flush();
                        return memoryStream.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Protects a string using the encyption password and AES. The password will be stretched using a
        /// Rfc2898DeriveBytes object.
        /// </summary>
        /// <param name="input">The string to protect.</param>
        /// <returns>The protected string.</returns>
        public byte[] Protect([NotNull] string input)
        {
            return Protect(Encoding.UTF8.GetBytes(input));
        }

        internal byte[] EncryptAndSecureWithoutPasswordGeneration(byte[] input, byte[] statePassword)
        {
            return SuiteB.Encrypt(statePassword, new ArraySegment<byte>(input));
        }

        /// <inheritdoc />
        public byte[] EncryptAndSecure(byte[] input, byte[] salt)
        {
            return EncryptAndSecureWithoutPasswordGeneration(input, GetStatePassword(salt));
        }

        internal byte[] DecryptAndAuthenticateWithoutPasswordGeneration(byte[] input, byte[] statePassword)
        {
            // SuiteB.Decrypt returns null on failure, so a wrong key or tampered data becomes an
            // exception instead of a null result.
            byte[] result = SuiteB.Decrypt(statePassword, new ArraySegment<byte>(input));

            if (result == null)
            {
                throw new InvalidOperationException("The data could not be decrypted.");
            }

            return result;
        }

        /// <inheritdoc />
        public byte[] DecryptAndAuthenticate(byte[] input, byte[] salt)
        {
            return DecryptAndAuthenticateWithoutPasswordGeneration(input, GetStatePassword(salt));
        }

        private byte[] GetStatePassword(byte[] salt)
        {
            return GetStatePassword(salt, GetEncryptionPassword());
        }

        private static byte[] GetStatePassword([NotNull] byte[] salt, string encryptionPassword)
        {
            byte[] clearPassword;
            // 10,000 PBKDF2 rounds producing 32 bytes; the same salt and password always give the
            // same state key.
            using (var rfc = new PBKDF2(SuiteB.HmacFactory, encryptionPassword, salt, 10 * 1000))
            {
                clearPassword = rfc.GetBytes(32);
            }

            return clearPassword;
        }

        /// <summary>
        /// Decrypts a previously protected buffer using the encyption password and AES.
        /// The password will be stretched using a Rfc2898DeriveBytes object..
        /// If <paramref name="recoveryPassword"/> is null or empty an empty password will be tried after
        /// the configured one fails.
        /// </summary>
        /// <param name="buffer">The protected buffer.</param>
        /// <param name="recoveryPassword">A recovery password that will be tried.</param>
        /// <returns>The decrypted buffer.</returns>
        // ReSharper disable once MethodOverloadWithOptionalParameter
        [CanBeNull]
        public byte[] UnprotectBuffer([NotNull] byte[] buffer, string recoveryPassword = null)
        {
            // If a recovery password was supplied we assume that the caller knows best
            if (recoveryPassword.IsNotNullOrEmpty())
            {
                return UnprotectInternal(buffer, recoveryPassword);
            }

            try
            {
                // Any failure with the configured password, including a null password, is retried
                // once with an empty password; if that also fails, its exception propagates.
                return UnprotectInternal(buffer, _Configuration.EncryptionSettings.Password);
            }
            catch
            {
                // Try an empty password too
                return UnprotectInternal(buffer, string.Empty);
            }
        }

        /// <inheritdoc />
        public ISecureDataSession CreateSecureDataSession(byte[] salt)
        {
            // The state key is derived once here, so the session keeps the key of the password
            // current at creation time.
            return new SecureDataSession(this, GetStatePassword(salt), salt);
        }

        [CanBeNull]
        private static byte[] UnprotectInternal(byte[] buffer, string password)
        {
            // Null or empty input yields null rather than an exception.
            if (buffer == null || buffer.Length == 0)
            {
                return null;
            }

            var memoryStream = new MemoryStream(buffer);
            var reader = new BinaryReader(memoryStream);

            using (Aes cryptoAlgorithm = Aes.Create())
            {
                cryptoAlgorithm.IV = reader.ReadBytes(16);

                using (var key = new Rfc2898DeriveBytes(password ?? string.Empty, cryptoAlgorithm.IV, 1024))
                {
                    cryptoAlgorithm.Key = key.GetBytes(32);

                    using (ICryptoTransform encryptor = cryptoAlgorithm.CreateDecryptor())
                    {
                        // Reads everything after the IV. A buffer shorter than 16 bytes gives a
                        // short IV, and setting it throws.
                        byte[] value = reader.ReadBytes(buffer.Length - 16);

                        return encryptor.TransformFinalBlock(value, 0, value.Length);
                    }
                }
            }
        }

        /// <summary>
        /// Decrypts a previously protected buffer using the encyption password and AES.
        /// The password will be stretched using a Rfc2898DeriveBytes object.
        /// </summary>
        /// <param name="buffer">The protected string.</param>
        /// <param name="recoveryPassword">A recovery password that will be tried.</param>
        /// <returns>The decrypted string.</returns>
        // ReSharper disable once MethodOverloadWithOptionalParameter
        [CanBeNull]
        public string UnprotectString([NotNull] byte[] buffer, string recoveryPassword = null)
        {
            if (buffer == null)
            {
                // ReSharper disable once RedundantIfElseBlock - More readable that way
                return null;
            }
            else
            {
                byte[] data = UnprotectBuffer(buffer, recoveryPassword);

                if (data == null)
                {
                    return null;
                }

                return Encoding.UTF8.GetString(data);
            }
        }

        /// <inheritdoc />
        public TResult Protect<TResult>(Func<string, TResult> action)
        {
            return action(_Configuration.EncryptionSettings.Password);
        }

        /// <inheritdoc />
        public TResult Unprotect<TResult>(Func<string, TResult> action)
        {
            return action(_Configuration.EncryptionSettings.Password);
        }

        private byte[] TranscodeString(byte[] buffer, string oldPassword)
        {
            try
            {
                // Uses the result only as a test: if the current password decrypts the data, the
                // original bytes are returned unchanged.
                UnprotectString(buffer, _Configuration.EncryptionSettings.Password);
                return buffer;
            }
            catch (CryptographicException)
            {
                // Ignored, since we can retry with an old password
            }

            // Only a CryptographicException reaches this point; other errors from the test above
            // propagate to the handler.
            string data = UnprotectString(buffer, oldPassword);

            // Re-encrypts with the current password, which ChangeEncryptionPassword already
            // stored.
            return Protect(data);
        }

        private byte[] TranscodeBuffer(byte[] buffer, string oldPassword)
        {
            try
            {
                UnprotectBuffer(buffer, _Configuration.EncryptionSettings.Password);
                return buffer;
            }
            catch (CryptographicException)
            {
                // Ignored, since we can retry with an old password
            }

            byte[] data = UnprotectBuffer(buffer, oldPassword);
            return Protect(data);
        }

        private IEnumerable<Guid> ProcessPasswordUpdate(ReplicationData<SetCertificateEncryptionPasswordReplicationArtifact> data)
        {
            using (TraceOperation operation = _Trace.StartOperation("Processing password update"))
            {
                // Only the newest artifact counts; earlier ones in the batch are still
                // acknowledged by the returned ids.
                string password = data.Artefacts.Last().Artifact.Password;

                if (password.IsNotNullOrEmpty())
                {
                    _Trace.Verbose("Password is not empty. Changing local password.");
                    // On a receiving role this stores the password and raises the change event but
                    // does not replicate again.
                    ChangeEncryptionPassword(password);
                }
                else
                {
                    _Trace.Verbose("Password is empty. It will not be used.");
                }

                return data.Artefacts.Select(e => e.Id);
            }
        }

        private void OnReplicationPartnerAdded(object sender, ReplicationPartnerAddedEventArgs e)
        {
            ReplicatePasswordIfOnIntranetRole(e.Replicate);
        }

        private void ReplicatePasswordIfOnIntranetRole(Action<ReplicationArtifact> replicationAction)
        {
            // Both conditions are needed: the artifact constructor throws on an empty password,
            // and only the intranet role is the source.
            if (ServiceManagement.CurrentRole == EvdaDorRoles.Intranet && _Configuration.EncryptionSettings.Password.IsNotNullOrEmpty())
            {
                replicationAction(new SetCertificateEncryptionPasswordReplicationArtifact(_Configuration.EncryptionSettings.Password));
            }
        }

        /// <summary>
        /// Decrypts a previously protected buffer using the encyption password and AES.
        /// The password will be stretched using a Rfc2898DeriveBytes object.
        /// </summary>
        /// <param name="buffer">The protected string.</param>
        /// <param name="password">The password which will be tried.</param>
        /// <returns>The decrypted string.</returns>
        [CanBeNull]
        private static string UnprotectStringInternal([NotNull] byte[] buffer, string password)
        {
            if (buffer == null || buffer.Length == 0)
            {
                return null;
            }

            var memoryStream = new MemoryStream(buffer);
            var reader = new BinaryReader(memoryStream);

            using (Aes cryptoAlgorithm = Aes.Create())
            {
                cryptoAlgorithm.IV = reader.ReadBytes(16);

                using (var key = new Rfc2898DeriveBytes(password ?? string.Empty, cryptoAlgorithm.IV, 1024))
                {
                    cryptoAlgorithm.Key = key.GetBytes(32);

                    using (ICryptoTransform encryptor = cryptoAlgorithm.CreateDecryptor())
                    {
                        byte[] value = reader.ReadBytes(buffer.Length - 16);

                        byte[] result = encryptor.TransformFinalBlock(value, 0, value.Length);

                        return Encoding.UTF8.GetString(result);
                    }
                }
            }
        }

        /// <summary>
        /// Fixed salt for the parameterless GetHMAC; changing it alters every checksum made with
        /// that overload.
        /// </summary>
        private static Guid _Salt = new Guid("816DA28D-2C8D-4D5C-A2E2-98FF0CFFB4B3");
    }
}
