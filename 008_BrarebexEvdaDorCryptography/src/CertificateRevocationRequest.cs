/*
 * Abstract base for revocation messages that adds nothing to the provider message's subject name.
 */
namespace Brarebex.EvdaDor.Cryptography
{
    public abstract class CertificateRevocationRequest : CertificateProviderMessage
    {
        protected CertificateRevocationRequest(string subjectDistinguishedName) : base(subjectDistinguishedName)
        {
        }
    }
}
