/*
 * Carries the outcome of a chain build: combined status flags plus the per-certificate elements,
 * both set once in the constructor.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Brarebex.Security.Cryptography.X509Certificates
{
    public class X509CertificateChain
    {
        public IEnumerable<X509CertificateChainElement> ChainElements { get; }

        public X509ChainStatusFlags Status { get; }

        public X509CertificateChain(X509ChainStatusFlags status, IEnumerable<X509CertificateChainElement> chainElements)
        {
            // The sequence is kept by reference, not copied.
            this.ChainElements = chainElements;
            this.Status = status;
        }
    }
}
