using InfiniTec.Collection.Generic;
using JetBrains.Annotations;
using Brarebex.EvdaDor.MessageTracking;
using Brarebex.EvdaDor.Security;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Represents a container for validation information of a PGP message.
    /// </summary>
    public sealed class PgpSignatureValidationResult : SignatureValidationResult
    {
        /// <summary>
        /// Gets information about each signer of the PGP message.
        /// </summary>
        public IEnumerable<PgpSignerInfo> SignerInfos { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PgpSignatureValidationResult"/> class.
        /// </summary>
        /// <param name="validationError">Specifies the validation error.</param>
        public PgpSignatureValidationResult(string validationError)
            : base(validationError)
        {
            // The error constructor sets an empty list instead of null, so HasContentBeenModified
            // and CreateSignatureValidationResult can enumerate without a null check.
            SignerInfos = Enumerable.Empty<PgpSignerInfo>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PgpSignatureValidationResult"/> class.
        /// </summary>
        /// <param name="signerInfos">Specifies additional information of the PGP message's signature.</param>
        public PgpSignatureValidationResult([NotNull] IEnumerable<PgpSignerInfo> signerInfos)
        {
            if (signerInfos is null)
            {
                throw new ArgumentNullException(nameof(signerInfos));
            }

            // The signer infos are materialised once so that repeated enumeration gives the same
            // result.
            SignerInfos = signerInfos.Execute();
        }

        /// <summary>
        /// Gets information about the PGP signature validation algorithm and its result.
        /// </summary>
        /// <returns>
        /// Object of type <see cref="PgpSignatureValidation"/> representing the result of the PGP signature validation.
        /// </returns>
        public override CryptographicOperationResult CreateSignatureValidationResult()
        {
            // A new result object wrapping the same signer infos is built on each call.
            return new PgpSignatureValidation(SignerInfos);
        }

        /// <summary>
        /// Gets a value determining whether at least one content hash does not match its expected value.
        /// 
        /// Note: A value of <see langword="true"/> indicates that the PGP message was modified. This might be a false alarm if CRLF of the original message were
        /// modified to comply to RFC 2822. However we are neither able to detect whether the original message used LF or CRLF nor able to determine whether
        /// the message has to be PGP/MIME or in line.
        /// </summary>
        public override bool HasContentBeenModified => SignerInfos.Any(p => p.ValidationResult == SignatureStatus.DoesNotMatch);
    }
}
