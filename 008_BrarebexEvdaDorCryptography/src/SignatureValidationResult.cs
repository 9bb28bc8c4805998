using Brarebex.EvdaDor.MessageTracking;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Base class for all validators
    /// </summary>
    public abstract class SignatureValidationResult
    {
        /// <summary>
        /// Returns the result of the signature validation as a <seealso cref="CryptographicOperationResult"/> object.
        /// </summary>
        public abstract CryptographicOperationResult CreateSignatureValidationResult();

        /// <summary>
        /// Gets a value determining whether at least one content hash does not match its expected value.
        /// </summary>
        public abstract bool HasContentBeenModified { get; }

        /// <summary>
        ///Gets a error message, if something wrong during the signing/validating
        /// </summary>
        public string ValidationError { get; }

        /// <summary>
        ///  Initializes a new instance of the <see cref="SignatureValidationResult"/> class.
        /// </summary>
        protected SignatureValidationResult() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="SignatureValidationResult"/> class.
        /// </summary>
        /// <param name="validationError">Specifies the validation error.</param>
        protected SignatureValidationResult(string validationError)
        {
            // The parameterless constructor leaves ValidationError null; only this constructor
            // sets it.
            ValidationError = validationError;
        }
    }
}
