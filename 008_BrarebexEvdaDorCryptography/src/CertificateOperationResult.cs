/*
 * Outcome of a certificate operation: SuccessFor builds a Success result with no error text, while
 * the public constructor lets callers set any status and error text.
 */
namespace Brarebex.EvdaDor.Cryptography
{
    public class CertificateOperationResult
    {
        public string SubjectDistinguishedName { get; }

        public string ErrorText { get; }

        public CertificateOperationStatus Status { get; }

        /// <summary>
        /// Used by SuccessFor; ErrorText is left null.
        /// </summary>
        private CertificateOperationResult(string subjectDistinguishedName)
        {
            SubjectDistinguishedName = subjectDistinguishedName;
            Status = CertificateOperationStatus.Success;
        }

        public static CertificateOperationResult SuccessFor(string subjectDistinguishedName)
        {
            return new CertificateOperationResult(subjectDistinguishedName);
        }

        public CertificateOperationResult(string subjectDistinguishedName, CertificateOperationStatus status, string errorText)
        {
            SubjectDistinguishedName = subjectDistinguishedName;
            ErrorText = errorText;
            Status = status;
        }
    }
}
