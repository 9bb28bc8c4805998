/*
 * Describes one certificate within a chain as read-only values: names, validity dates, thumbprint
 * and that certificate's own status flags.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Brarebex.Security.Cryptography.X509Certificates
{
    public class X509CertificateChainElement
    {
        public string Subject { get; }
        public string Issuer { get; }
        public DateTime NotAfter { get; }
        public DateTime NotBefore { get; }
        public string FriendlyName { get; }
        public string Thumbprint { get; }
        public X509ChainStatusFlags ChainStatus { get; }

        /// <summary>
        /// Internal, so code outside the assembly sees only the values above, not the certificate
        /// object itself.
        /// </summary>
        internal X509Certificate2 Certificate { get; }

        /// <summary>
        /// Stores every argument as given with no null or range checks; NotAfter precedes
        /// NotBefore, so positional callers must pass the end date first.
        /// </summary>
        public X509CertificateChainElement
        (
            string subject,
            string issuer,
            DateTime notAfter,
            DateTime notBefore,
            string friendlyName,
            string thumbprint,
            X509ChainStatusFlags chainStatus,
            X509Certificate2 certificate
        )
        {
            this.Subject = subject;
            this.Issuer = issuer;
            this.NotAfter = notAfter;
            this.NotBefore = notBefore;
            this.FriendlyName = friendlyName;
            this.Thumbprint = thumbprint;
            this.ChainStatus = chainStatus;
            this.Certificate = certificate;
        }
    }
}
