/*
 * Request to sign an XML element with an X.509 certificate; it stands alone instead of deriving
 * from CreateSignatureRequest, so it works on an XmlElement instead of streams.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Brarebex.Security.Cryptography.Keys;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Provides information to create a Xml signature.
    /// </summary>
    public sealed class CreateXmlSignatureRequest
    {
        public XmlElement ContentToSign { get; }
        
        /// <summary>
        /// The signing algorithm.
        /// </summary>
        public MessageIntegrityCheckAlgorithm Algorithm { get; }
        public X509Certificate2 SigningCertificate { get; }
        /// <summary>
        /// Unlike the other properties it is settable and not set by the constructor, so it stays
        /// null until a caller assigns chain certificates.
        /// </summary>
        public IEnumerable<X509Certificate2> ChainCertificates { get; set; }
        public SignaturePlacement Placement { get; }

        public CreateXmlSignatureRequest([NotNull] XmlElement contentToSign, MessageIntegrityCheckAlgorithm algorithm, SignaturePlacement placement, [NotNull] X509Certificate2 signingCertificate)
        {
            // The content is checked before the certificate, so when both are null the
            // contentToSign parameter is reported.
            if (contentToSign == null)
            {
                throw new ArgumentNullException(nameof(contentToSign));
            } 
            
            if (signingCertificate == null)
            {
                throw new ArgumentNullException(nameof(signingCertificate));
            }

            ContentToSign = contentToSign;
            Algorithm = algorithm;
            SigningCertificate = signingCertificate;
            Placement = placement;
        }
    }
}
