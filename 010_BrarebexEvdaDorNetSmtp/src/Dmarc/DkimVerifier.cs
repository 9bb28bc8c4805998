/*
 * Verifies one DKIM signature on a received mail. VerifyAsync checks the header syntax, then asks
 * the key resolvers named by the header's query methods for the public key and checks that the key
 * allows the header's hash. It then recomputes the body hash with the base class's canonicalizing
 * streams. It also hashes the mail's signed headers plus the DKIM header with its signature value
 * blanked, verifies that hash with the key and checks expiry. Failures found after a key is known
 * are OR-combined into one flag value, while earlier failures return at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using InfiniTec.Diagnostics;
using JetBrains.Annotations;
using Brarebex.EvdaDor.Dmarc;
using Brarebex.EvdaDor.MailValidation;
using Brarebex.EvdaDor.MessageTracking;
using Brarebex.EvdaDor.ProxySystem;
using static System.String;

namespace Brarebex.EvdaDor.Net.Smtp.Dmarc
{
    /// <summary>
    /// Represents a class that validates a dkim signaturee
    /// </summary>
    [MailDirections(MailDirections.Inbound)]
    public class DkimVerifier : DkimModule
    {
        private readonly DkimHeader _Header;
        /// <summary>
        /// Matched against the header's query methods by their Method value in VerifyAsync.
        /// </summary>
        private readonly IReadOnlyCollection<IDkimKeyResolver> _KeyResolver;
        /// <summary>
        /// Null or empty means debugging is off; it is set only through EnableDebugging.
        /// </summary>
        private string _DebugPath;

        private readonly Trace _Trace;

        /// <inheritdoc />
        protected override DkimCanonicalization HeaderCanonicalization => _Header.HeaderCanonicalization;

        /// <summary>
        /// Create a new instance of the <see cref="DkimVerifier"/> class
        /// </summary>
        /// <param name="header">The dkim header to verify</param>
        /// <param name="keyResolver">A list of key resolver to use for resolving signing keys</param>
        public DkimVerifier([NotNull] DkimHeader header, [NotNull] Trace trace, params IDkimKeyResolver[] keyResolver)
        {
            _Header = header ?? throw new ArgumentNullException(nameof(header));
            _KeyResolver = keyResolver;
            this._Trace = trace ?? throw new ArgumentNullException(nameof(trace));
        }

        /// <summary>
        /// Enables debugging for dkim verification and drops additional files to a directory.
        /// WARNING: ON A PRODUCTION MACHINE THIS SHOULD BE CONSIDERED A SECURITY RISK
        /// </summary>
        public void EnableDebugging(string targetPath)
        {
            // Each later VerifyAsync call writes the canonicalized body and header data as new
            // files under this directory.
            _DebugPath = targetPath;
        }

        /// <summary>
        /// Verifies the dkim signature
        /// </summary>
        /// <param name="mail">The mail object to verify</param>
        /// <returns>The validation result</returns>
        public async Task<DkimValidationResult> VerifyAsync(Mail mail, CancellationToken cancellationToken)
        {
            using (TraceOperation operation = _Trace.StartOperation("Verifying DKIM signature"))
            {
                // An invalid header returns SyntaxError before any key lookup or hashing takes
                // place.
                if (!_Header.IsValid(out var exception))
                {
                    if (exception != null)
                    {
                        _Trace.ExceptionAsVerbose(exception, "The header is invalid: {0}", _Header);
                    }
                    else
                    {
                        _Trace.Verbose("The header is invalid: {0}", _Header);
                    }

                    return new DkimValidationResult(DkimSignatureFailures.SyntaxError);
                }

                var result = DkimSignatureFailures.None;


                // The join yields resolvers in the order of the header's query methods, once per
                // matching method; methods with no registered resolver are skipped.
                var keyResolvers = from m in _Header.PublicKeyQueryMethod
                                    join r in _KeyResolver on m equals r.Method
                                    select r;

                // Stays false when the join is empty, which is reported as an unsupported query
                // method rather than as a failed lookup.
                bool resolverExecuted = false;

                
                DkimPublicKey signingKey = null;

                string domainIdentifier = _Header.SigningDomainIdentifier;
                var namespaceSelector = _Header.NamespaceSelector;
                var expectedBodyHash = _Header.BodyHash;

                foreach (var keyResolver in keyResolvers)
                {
                    resolverExecuted = true;
                    _Trace.Verbose("Resolving key, {0} on {1}", namespaceSelector, domainIdentifier);
                    var resolverResult= await keyResolver.ResolveAsync(domainIdentifier, namespaceSelector, _Trace, cancellationToken);
                    if (resolverResult.Status == DkimSignatureFailures.None)
                    {
                        _Trace.Verbose("Key found.");
                        signingKey = resolverResult.Key;
                        result = DkimSignatureFailures.None;
                        break;
                    }
                    else
                    {
                        // Only the last failing resolver's status is kept. A later success ends
                        // the loop and clears any failure reached earlier.
                        result = resolverResult.Status;
                    }
                }

                if (!resolverExecuted)
                {
                    _Trace.Verbose("No supported key query mechanism found.");
                    return new DkimValidationResult(DkimSignatureFailures.QueryMethodNotSupported,
                                                             domainIdentifier.NullForEmpty().ToPunycodeIfNecessary());
                }

                // A stored failure stops verification only when no resolver found a key.
                if (result != DkimSignatureFailures.None)
                {
                    return new DkimValidationResult(result, domainIdentifier.NullForEmpty().ToPunycodeIfNecessary());
                }

                // A None result after at least one resolver ran can only come from the break, so
                // signingKey was set by a successful resolver.
                _Trace.Verbose("Signing hash is {0}.", signingKey.AllowedSignatures);
                if (!IsHashSupported(signingKey.AllowedSignatures))
                {
                    _Trace.Verbose("The signing hash used ({0}) is not in the list of allowed signatures {1}.", _Header.SignatureAlgorithm, signingKey.AllowedSignatures);
                    return new DkimValidationResult(DkimSignatureFailures.InappropriateHashAlgorithm,
                                             domainIdentifier.NullForEmpty().ToPunycodeIfNecessary());
                }

                // Only rsa-sha1 hashes with SHA-1; rsa-sha256 and Ed25519 both use SHA-256,
                // matching the checks in IsHashSupported.
                bool hashWithSha256 = _Header.SignatureAlgorithm != DkimAlgorithm.RsaSha1Algorithm;
                // Body canonicalization and the optional body length come from the header, so the
                // body is hashed the way the signer declared.
                byte[] bodyHash = await ComputeHashAsync(crypto => SerializeContentAsync(crypto, mail, _Header.BodyCanonicalization, _Header.BodyLengthCount), hashWithSha256, GetDebugPath("Body"));

                if (!bodyHash.SequenceEqual(expectedBodyHash))
                {
                    _Trace.Verbose("Body hash does not match. Expected {0}, actual {1}.", expectedBodyHash.ToHexString(), bodyHash.ToHexString());
                    result |= DkimSignatureFailures.BodyUnverified;
                }
                else
                {
                    _Trace.Verbose("Body hash is ok.");
                }

                // The DKIM header's own lines are joined with \n so the b= value can be blanked
                // even when folded, since \s also matches the line breaks; for example "b=abc\n
                // def;" becomes "b=;". After the trailing break is trimmed, the text is split back
                // into lines, and CanonicalizeHeaderAsync writes this template last without a
                // closing line break.
                var headerTemplate = Regex.Replace(_Header.OriginalHeaderLines.Join("\n"), "b=[a-zA-Z0-9/+=\\s]+", "b=").TrimEnd('\r', '\n').Split('\n');
                byte[] headerHash = await ComputeHashAsync(crypto => CanonicalizeHeaderAsync(mail.Headers, crypto, headerTemplate), hashWithSha256, GetDebugPath("Header"));

                try
                {
                    // Ed25519 keys ignore the algorithm argument, while RSA keys choose SHA-256 or
                    // SHA-1 from it.
                    if (!signingKey.Verify(headerHash, this._Header.SignatureData, this._Header.SignatureAlgorithm))
                    {
                        _Trace.Verbose("Header hash verification failed.");
                        result |= DkimSignatureFailures.HeaderUnverified;
                    }

                    // A missing expiration defaults to DateTime.MaxValue, so such a signature
                    // never counts as expired.
                    if (_Header.SignatureExpiration.GetValueOrDefault(DateTime.MaxValue) < DateTime.Now)
                    {
                        _Trace.Verbose("Signature is expired.");
                        result |= DkimSignatureFailures.Expired;
                    }

                    _Trace.Verbose("Validation result is {0}", result);
                    // The result can combine BodyUnverified, HeaderUnverified and Expired, and it
                    // carries the signature timestamp.
                    return new DkimValidationResult(result, domainIdentifier.ToPunycodeIfNecessary(), _Header.SignatureTimestamp);

                }
                catch (InvalidDkimHeaderValueException)
                {
                    // A header value that fails to parse inside the try block yields SyntaxError
                    // instead of propagating the exception.
                    return new DkimValidationResult(DkimSignatureFailures.SyntaxError,
                                             domainIdentifier.NullForEmpty().ToPunycodeIfNecessary());
                }

            }
        }

        private string GetDebugPath(string part)
        {
            if (_DebugPath.IsNullOrEmpty())
            {
                return null;
            }
            // The N format gives 32 hex digits without hyphens, so each call names a fresh file
            // such as "<guid>_Body.txt".
            return Path.Combine(_DebugPath, Format("{0:N}_{1}.txt", Guid.NewGuid(), part));
        }

        /// <summary>
        /// The Sha1 flag is required for rsa-sha1, and the Sha256 flag covers both rsa-sha256 and
        /// Ed25519; any other algorithm is unsupported.
        /// </summary>
        private bool IsHashSupported(DkimSignatures allowedSignatures)
        {
            return (_Header.SignatureAlgorithm == DkimAlgorithm.RsaSha1Algorithm && allowedSignatures.HasFlag(DkimSignatures.Sha1))
                || (_Header.SignatureAlgorithm == DkimAlgorithm.RsaSha256Algorithm && allowedSignatures.HasFlag(DkimSignatures.Sha256))
                || (_Header.SignatureAlgorithm == DkimAlgorithm.Ed25519Sha256Algorithm && allowedSignatures.HasFlag(DkimSignatures.Sha256));
        }

        /// <inheritdoc />
        protected override IEnumerable<string> GetSignedHeaders()
        {
            // The header's h= list decides which mail headers the base class canonicalizes, and
            // repeated names take occurrences from the bottom of the header block upward.
            return _Header.SignedHeaders;
        }
    }
}
