/*
 * Takes a snapshot of an X509 certificate's identifying and usage data: names, identifiers, key
 * usage, validity period, private-key presence and associated mail addresses. Everything is read
 * once in the constructor, so the values do not track later changes to the certificate object.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

using InfiniTec.Collection.Generic;
using Brarebex.Net;
using Brarebex.EvdaDor.AbstractSyntaxNotationOne.Extensions;
using Brarebex.EvdaDor.Security.X509Certificates;
using Brarebex.Security.Cryptography.Keys;
using Brarebex.Security.Cryptography.X509Certificates;

using X509CertificateExtension = Brarebex.EvdaDor.Security.X509Certificates.X509Certificate2Extension;

namespace Brarebex.EvdaDor.Security
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Sonar Analysis", "", Justification = "")]
    internal class X509CertificateInfo : IX509CertificateInfo
    {
        public X509Certificate2 Certificate { get; }

        public string Thumbprint { get; }

        public string Subject { get; }

        public Asn1X500DistinguishedName IssuerName { get; }

        public IReadOnlyCollection<ISubjectAlternativeName> AlternativeNames { get; }

        public string SubjectKeyIdentifier { get; }

        public string SerialNumber { get; }

        public X509EnhancedKeyUsageExtension EnhancedKeyUsage { get; }

        public X509KeyUsageFlags KeyUsage { get; }

        public bool HasPrivateKey { get; }

        public IEnumerable<EmailAddress> AssociatedMailAddresses { get; }

        public System.DateTime NotAfter { get; }

        public System.DateTime NotBefore { get; }

        public string Issuer { get; }

        /// <summary>
        /// The certificate is assumed to be non-null; its properties are read without a null check.
        /// </summary>
        public X509CertificateInfo(X509Certificate2 certificate)
        {
            Certificate = certificate;

            Thumbprint = certificate.Thumbprint;
            Subject = certificate.Subject;
            // The issuer is kept both as a plain string (Issuer) and converted to an
            // Asn1X500DistinguishedName for structured comparison.
            IssuerName = certificate.IssuerName.ToAsn1X500DistinguishedName();

            X509SubjectAlternativeName subjectAlternativeNameExtension = certificate.GetSubjectAlternativeName();

            // Mail addresses are derived from the subject alternative name extension together with
            // the subject name, not from the extension alone.
            AssociatedMailAddresses = subjectAlternativeNameExtension.GetEmailAddresses(certificate.SubjectName);
            // When the certificate has no subject alternative name extension, this falls back to
            // an empty collection instead of null.
            AlternativeNames = (subjectAlternativeNameExtension?.Names ?? Enumerable.Empty<ISubjectAlternativeName>()).MaterializeIfRequired();

            // The key identifier, the enhanced key usage extension and the key usage flags are
            // read through the project's X509Certificate2Extension helpers rather than from the
            // certificate directly.
            SubjectKeyIdentifier = X509CertificateExtension.GetSubjectKeyIdentifier(certificate);
            SerialNumber = certificate.SerialNumber;

            EnhancedKeyUsage = X509CertificateExtension.GetEnhancedKeyUsageExtension(certificate);
            KeyUsage = X509CertificateExtension.GetKeyUsage(certificate);

            // Reflects the private key state of this certificate object at the moment of
            // construction.
            HasPrivateKey = certificate.HasPrivateKey;

            this.NotAfter = certificate.NotAfter;
            this.NotBefore = certificate.NotBefore;
            this.Issuer = certificate.Issuer;
        }
    }
}
