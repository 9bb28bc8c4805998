using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using InfiniTec.Collection.Generic;
using InfiniTec.Diagnostics;
using JetBrains.Annotations;
using Brarebex.EvdaDor.Dmarc;
using Brarebex.EvdaDor.MessageTracking;
using Brarebex.EvdaDor.ProxySystem;

namespace Brarebex.EvdaDor.Net.Smtp.Dmarc
{
    /// <summary>
    /// Represents a class that handles adding dkim signatures to a Mail instance
    /// </summary>
    [MailDirections(MailDirections.Outbound)]
    public class DkimSigner : DkimModule
    {
        [NotNull]
        private readonly IEnumerable<DkimSignatureProvider> _SignatureProviders;

        /// <summary>
        /// The maxmimum expiration distance for a signature time stamp and the expiration datetime
        /// </summary>
        [PublicAPI]
        public TimeSpan? Expiration { get; set; }

        /// <summary>
        /// Gets or sets the canonicalization method used for headers
        /// </summary>
        protected override DkimCanonicalization HeaderCanonicalization { get; }

        /// <summary>
        /// Gets or sets the canonicalization method used for bodies
        /// </summary>
        [PublicAPI]
        public DkimCanonicalization BodyCanonicalization { get; }

        /// <summary>
        /// Gets or sets the body length count
        /// </summary>
        /// <remarks>
        /// The mail is only valid to a certain body length count. Further data is ignored
        /// NEVER use it
        /// </remarks>
        [PublicAPI]
        public int? BodyLength { get; }

        /// <summary>
        /// Gets a list of headers that must be signed.
        /// </summary>
        /// <remarks>
        /// If this list is empty, the best practice headers (Subject, From, Date, Reply-To, CC, Message-ID) are signed if
        /// present in the Mail
        /// </remarks>
        public ICollection<string> HeadersToSign { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DkimSigner"/> class
        /// </summary>
        /// <param name="signatureProviders">The signature providers to use for signing a mail</param>
        /// <param name="headerCanonicalization">The canonicalization algorithm to use</param>
        /// <param name="bodyCanonicalization">The body canonicalization algorithm</param>
        /// <param name="bodyLength">The maximum body count to include in hash calculation</param>
        public DkimSigner([NotNull] IEnumerable<DkimSignatureProvider> signatureProviders, DkimCanonicalization headerCanonicalization = DkimCanonicalization.Relaxed, DkimCanonicalization bodyCanonicalization = DkimCanonicalization.Relaxed, int? bodyLength = null)
        {
            // The providers are enumerated again on every signing call, producing one signature
            // header each.
            this._SignatureProviders = signatureProviders;
            this.BodyLength = bodyLength;
            this.HeaderCanonicalization = headerCanonicalization;
            this.BodyCanonicalization = bodyCanonicalization;
            this.HeadersToSign = new List<string>();
        }

        /// <summary>
        /// Computes a dkim signature for a given Mail instance
        /// </summary>
        /// <param name="mail">The mail to sign</param>
        public async Task SignAsync([NotNull] Mail mail)
        {
            if (mail == null)
            {
                throw new ArgumentNullException(nameof(mail));
            }

            // Hash the body part, it is the same for each signature
            byte[] bodyHash = await ComputeHashAsync(crypto => SerializeContentAsync(crypto, mail, this.BodyCanonicalization, this.BodyLength), true);

            foreach (var signatureProvider in this._SignatureProviders)
            {
                // Each provider gets its own header with its own domain, selector and timestamp.
                var header = this.PrepareHeader(bodyHash, signatureProvider);
                // The hash covers the header template with the signature value still empty.
                var hashTask = ComputeHashAsync(s => CanonicalizeHeaderAsync(mail.Headers, s, header.Serialize().MaterializeIfRequired()), true);

                // Signing the header is the only part that cannot be done asynchronously, because the API gives us no overload for asynchronous
                // signing.
                byte[] hash = await hashTask;
                // The signature is filled in after hashing; setting it earlier would change the
                // hashed template.
                header.SignatureData = signatureProvider.SignHeaderData(hash);
                // Adding the header after hashing keeps this signature out of the headers hashed
                // for later providers.
                mail.Headers.Add(header, DuplicateHeaderOption.None);
            }
        }

        internal DkimHeader PrepareHeader(byte[] bodyHash, DkimSignatureProvider signatureProvider)
        {
            var header = new DkimHeader
            {
                // Signer implementation. Set up best practices values
                Version = "1",
                HeaderCanonicalization =  this.HeaderCanonicalization,
                BodyCanonicalization = this.BodyCanonicalization,
                SigningDomainIdentifier = signatureProvider.Domain,
                NamespaceSelector = signatureProvider.Selector,
                BodyLengthCount = this.BodyLength,
                SignatureExpiration = this.Expiration.HasValue ? Time.Now().ToUniversalTime()+ this.Expiration : null,
                SignatureTimestamp = Time.Now().ToUniversalTime(),
                BodyHash = bodyHash,
                SignatureData = null,
                SignedHeaders = this.HeadersToSign.Any() ? this.HeadersToSign.MaterializeIfRequired() : GetDefaultHeadersToSign(),
                SignatureAlgorithm = signatureProvider.SignatureAlgorithm
            };
            return header;
        }

        /// <summary>
        /// Each name appears twice. The second slot takes an older instance when one exists and
        /// otherwise adds nothing to the hash, so a header of that name added later breaks the
        /// signature.
        /// </summary>
        internal static IReadOnlyCollection<string> GetDefaultHeadersToSign()
        {
            // We need to double the names because that is at least the behavior of a specific mail server
            return new[]
            {
                "Subject", "Subject",
                WellKnownHeaders.Author.Name, WellKnownHeaders.Author.Name,
                "Date", "Date",
                WellKnownHeaders.ReplyTo.Name, WellKnownHeaders.ReplyTo.Name,
                WellKnownHeaders.CCRecipients.Name, WellKnownHeaders.CCRecipients.Name,
                "Message-Id", "Message-Id"
            };
        }

        /// <inheritdoc />
        protected override IEnumerable<string> GetSignedHeaders()
        {
            // An empty list falls back to the defaults, consistent with the signed-header list
            // written into the header.
            return this.HeadersToSign.Any() ? this.HeadersToSign : GetDefaultHeadersToSign();
        }
    }
}
