/*
 * Represents a rewritten link that routes a mail recipient through the web portal before reaching
 * the original URL, and converts it to and from an encrypted, URL-safe id. Encrypt writes a
 * version byte, the session salt and one encrypted inner record holding all properties. The
 * byte-array constructor reads that layout, or the older version 1 layout whose fields are
 * encrypted one by one. CreateAbsoluteUri wraps the encoded id in the portal's link address. Both
 * directions obtain their session through CreateSecureDataSession, so a link decrypts only with a
 * service that produces a matching session.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using JetBrains.Annotations;
using Brarebex;
using Brarebex.Net;
using Brarebex.EvdaDor;
using Brarebex.EvdaDor.Security;

namespace Brarebex.EvdaDor.WebPortal
{
    public class SafeguardUrl
    {
        /// <summary>
        /// Encrypt always writes this version. The reading constructor still accepts versions 1 to
        /// 3 and fills the fields those versions lack with defaults.
        /// </summary>
        private const byte SafeguardUrlVersion = 4;

        public EmailAddress Recipient { get; }

        public Uri OriginalUrl { get; }

        public bool IsEmbedded { get; }

        public bool IsLinkTrackingEnabled { get; }

        public int TenantId { get; }

        public bool IsEnabled { get; }

        public bool IsUrlTooLong { get; }

        /// <summary>
        /// Links built through this constructor always carry TenantId 0, which Encrypt then writes.
        /// </summary>
        public SafeguardUrl([NotNull] EmailAddress recipient, Uri originalUrl, bool isEnabled, bool isEmbedded, bool isLinkTrackingEnabled, bool isUrlTooLong)
        {
            // Only the recipient is checked here. Encrypt reads OriginalUrl.AbsoluteUri, so
            // originalUrl must be set before encrypting.
            if (recipient.IsNullOrEmpty()) throw new ArgumentNullException(nameof(recipient));

            Recipient = recipient;
            OriginalUrl = originalUrl;
            IsEnabled = isEnabled;
            IsEmbedded = isEmbedded;
            IsLinkTrackingEnabled = isLinkTrackingEnabled;
            IsUrlTooLong = isUrlTooLong;
            TenantId = 0;
        }

        /// <summary>
        /// Decodes bytes produced by Encrypt, using the same session setup as
        /// Encrypt(ISecureDataService).
        /// </summary>
        public SafeguardUrl(byte[] data, ISecureDataService secureDataService)
            : this(data, CreateSecureDataSession(secureDataService))
        {
        }

        private SafeguardUrl(byte[] data, ISecureDataSession secureDataSession)
        {
            using (var reader = new BinaryReader(new MemoryStream(data)))
            {
                var version = reader.EnsureVersion(SafeguardUrlVersion);
                // Version 1 keeps the flags in clear and has no enabled or too-long flags, so
                // these are fixed to true and false.
                if (version == 1)
                {
                    var encryptedSender = reader.ReadBuffer();
                    var encryptedOriginalUrl = reader.ReadBuffer();
                    IsEmbedded = reader.ReadBoolean();
                    IsLinkTrackingEnabled = reader.ReadBoolean();

                    Recipient = EmailAddress.Parse(Encoding.UTF8.GetString(secureDataSession.DecryptAndAuthenticate(encryptedSender)));
                    OriginalUrl = new Uri(Encoding.UTF8.GetString(secureDataSession.DecryptAndAuthenticate(encryptedOriginalUrl)));
                    IsEnabled = true;
                    IsUrlTooLong = false;
                }
                else
                {
                    var salt = reader.ReadBuffer();
                    // Everything after the salt is one encrypted buffer. It is authenticated and
                    // decrypted before any field is parsed, then read by a second reader in the
                    // order Encrypt wrote it.
                    var decryptedData = secureDataSession.DecryptAndAuthenticate(reader.ReadBuffer());
                    using (var decryptedReader = new BinaryReader(new MemoryStream(decryptedData)))
                    {
                        Recipient = EmailAddress.Parse(decryptedReader.ReadString());
                        OriginalUrl = new Uri(decryptedReader.ReadString());
                        IsEmbedded = decryptedReader.ReadBoolean();
                        IsLinkTrackingEnabled = decryptedReader.ReadBoolean();
                        IsEnabled = decryptedReader.ReadBoolean();

                        // Version 2 has no tenant field, so TenantId keeps its default of 0.
                        if (version > 2)
                        {
                            TenantId = decryptedReader.ReadInt32();
                        }

                        // The && short-circuits, so for version 3 or lower no byte is read and the
                        // flag is false.
                        IsUrlTooLong = version > 3 && decryptedReader.ReadBoolean();
                    }
                }
            }
        }

        public byte[] Encrypt(ISecureDataService secureDataService)
        {
            return Encrypt(CreateSecureDataSession(secureDataService));
        }

        /// <summary>
        /// The outer writer builds the clear envelope of version, salt and encrypted buffer. The
        /// inner writer collects the fields that are encrypted together as one block.
        /// </summary>
        public byte[] Encrypt(ISecureDataSession secureDataSession)
        {
            using (var outputStream = new MemoryStream())
            using (var outputWriter = new BinaryWriter(outputStream))
            using (var innerStream = new MemoryStream())
            using (var innerWriter = new BinaryWriter(innerStream))
            {
                outputWriter.WriteVersion(SafeguardUrlVersion);

                outputWriter.WriteBuffer(secureDataSession.Salt);

                innerWriter.Write(Recipient.Address);
                // The field order here must match the version 2 and later branch of the reading
                // constructor exactly.
                innerWriter.Write(OriginalUrl.AbsoluteUri);
                innerWriter.Write(IsEmbedded);
                innerWriter.Write(IsLinkTrackingEnabled);
                innerWriter.Write(IsEnabled);
                innerWriter.Write(TenantId);
                innerWriter.Write(IsUrlTooLong);
                // Flushing before ToArray ensures every buffered inner field reaches the bytes
                // being encrypted.
                innerWriter.Flush();

                var encryptedData = secureDataSession.EncryptAndSecure(innerStream.ToArray());
                outputWriter.WriteBuffer(encryptedData);

                outputWriter.Flush();
                return outputStream.ToArray();
            }
        }

        public Uri CreateAbsoluteUri(ISecureDataSession secureDataSession, IBasicWebPortalConfigurationService webPortalConfigurationService, bool useExternalWebPortalUrl = false)
        {
            // The encrypted bytes are URL-token-encoded so they can be passed as the id query
            // value.
            return CreateAbsoluteUri(HttpServerUtility.UrlTokenEncode(Encrypt(secureDataSession)), webPortalConfigurationService, useExternalWebPortalUrl);
        }

        public static Uri CreateAbsoluteUri(string id, IBasicWebPortalConfigurationService webPortalConfigurationService, bool useExternalWebPortalUrl)
        {

            // The conditional operator binds last. With useExternalWebPortalUrl the external URL
            // is taken; otherwise the internal URL is used, falling back to the external one when
            // the internal URL is null.
            var baseUri = useExternalWebPortalUrl ? webPortalConfigurationService.ExternalServerUrl : webPortalConfigurationService.InternalServerUrl ?? webPortalConfigurationService.ExternalServerUrl;

            var baseUrl = baseUri.AbsoluteUri;
            // Without a trailing slash, the link segment would replace the last segment of the
            // base path instead of sitting under it. The slash is added only when missing, so no
            // double slash appears.
            if (!baseUrl.EndsWith("/", StringComparison.OrdinalIgnoreCase))
                baseUrl += "/";

            return new Uri(baseUrl + "link?id=" + id);
        }
        private static readonly byte[] Salt = new byte[32];

        /// <summary>
        /// Every session is created from the one static Salt array, so sessions made for encrypting
        /// and for decrypting with the same service match.
        /// </summary>
        public static ISecureDataSession CreateSecureDataSession(ISecureDataService secureDataService)
        {
            return secureDataService.CreateSecureDataSession(Salt);
        }
    }
}
