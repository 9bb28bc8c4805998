/*
 * Checks that the portal's tokens survive a round trip through the secure data service and are
 * refused once a single bit is altered. A Unity container builds the service and its
 * configuration, issue and diagnostics dependencies, and the encryption password is set before any
 * token is made. Registration tokens and safeguarded links are exported, read back, then altered
 * by one bit. The secure mail token is decoded by hand with a BinaryReader, and its stored hash is
 * recomputed from the fields read.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Brarebex.Configuration;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.RazorModels;
using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.WebPortal;
using Brarebex.Net;
using Security.Tests.Diagnostics;
using Unity;
using Unity.Lifetime;
using Xunit;
using Trace = InfiniTec.Diagnostics.Trace;

namespace Security.Tests.WebPortal
{
    /// <summary>
    /// The portal's tokens are made and protected with the secure data service, read back, and refused when changed.
    /// </summary>
    public class PortalTokenTests
    {
        /// <summary>
        /// Test configuration whose only server address is the external URL; every other setting is
        /// a fixed value that turns features off or picks a default.
        /// </summary>
        private sealed class PortalUrls : IBasicWebPortalConfigurationService
        {
            public Uri ExternalServerUrl => new Uri("https://portal.example.org/app");
            public Uri InternalServerUrl => null;
            public TimeSpan DefaultFileLifeTime => TimeSpan.FromDays(7);
            public bool UseCyrenAntivirus => false;
            public PdfMailPasswordStrength PasswordStrength => PdfMailPasswordStrength.Medium;
            public bool IsLargeFileTransferEnabled => false;
            public bool AvoidAttachmentsInPdfMail => false;
            public bool StoreEncryptionKeysForQuarantinedFiles => false;
            public string SharedSecret => null;
        }

        /// <summary>
        /// Both services are registered with ContainerControlledLifetimeManager, so this container
        /// hands out one shared instance of each.
        /// </summary>
        private static ISecureDataService Service(DiagnosticsTestEnvironment environment)
        {
            var container = new UnityContainer();
            container.RegisterInstance<IConfigurationManager>(environment.ConfigurationManager);
            container.RegisterInstance<IIssueService>(new IssueService(environment.ConfigurationManager));
            container.RegisterType<IDiagnosticsService, DiagnosticsService>(new ContainerControlledLifetimeManager());
            container.RegisterType<ISecureDataService, SecureDataService>(new ContainerControlledLifetimeManager());
            var service = (SecureDataService)container.Resolve<ISecureDataService>();
            // Setting the password here means every token in the test is protected under the same
            // key, so parsing can verify what exporting produced.
            service.ChangeEncryptionPassword("master secret");
            return service;
        }

        /// <summary>
        /// Decodes the URL-safe token, flips the lowest bit of one byte and re-encodes it. For
        /// example, 0x41 becomes 0x40. An index at or past the decoded length throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static string Change(string token, int index)
        {
            byte[] bytes = HttpServerUtility.UrlTokenDecode(token);
            bytes[index] ^= 1;
            return HttpServerUtility.UrlTokenEncode(bytes);
        }

        [Fact]
        public void TokensAreReadBackAndChangedOnesRefused()
        {
            using (var environment = new DiagnosticsTestEnvironment(string.Empty))
            {
                ISecureDataService service = Service(environment);
                var address = EmailAddress.Parse("user@example.org");

                // Registration: the address, invitation type and expiry are checked against the HMAC of the token's IV.
                var expires = new DateTime(2030, 1, 2, 3, 4, 5);
                string registration = new RegistrationInfo(address, InvitationType.AdministratorGeneratedPasswordReset, expires).Export(service);
                Assert.True(RegistrationInfo.TryParse(registration, service, out RegistrationInfo info));
                // Comparing object arrays checks all three fields in one assertion, and a failure
                // reports which one differs.
                Assert.Equal(new object[] { "user@example.org", InvitationType.AdministratorGeneratedPasswordReset, expires }, new object[] { info.MailAddress.Address, info.InvitationType, info.Expires });
                // Byte 34 lies in the address (version 4, IV 8, hash 20, length 1 come first).
                Assert.False(RegistrationInfo.TryParse(Change(registration, 34), service, out info));
                // The expiry, the last bytes, is signed with the address and the invitation type.
                Assert.False(RegistrationInfo.TryParse(Change(registration, HttpServerUtility.UrlTokenDecode(registration).Length - 1), service, out info));
                // After a failed parse the out value is null, so callers cannot read fields from a
                // refused token.
                Assert.Null(info);

                // Safeguarded link: sealed with the session of the fixed salt, opened with the service.
                var url = new SafeguardUrl(address, new Uri("http://example.com/a?b=c"), true, false, true, false);
                // The encrypted bytes are used directly, without URL encoding, and the same array
                // is altered below.
                byte[] data = url.Encrypt(service);
                var read = new SafeguardUrl(data, service);
                Assert.Equal(new object[] { "user@example.org", "http://example.com/a?b=c", true, false, true, false },
                             new object[] { read.Recipient.Address, read.OriginalUrl.AbsoluteUri, read.IsEnabled, read.IsEmbedded, read.IsLinkTrackingEnabled, read.IsUrlTooLong });
                // Flipping a bit near the end must make the constructor throw rather than return a
                // link with changed fields.
                data[data.Length - 5] ^= 1;
                Assert.Throws<InvalidOperationException>(() => new SafeguardUrl(data, service));
                // Without an internal URL the link points at the external one.
                Uri link = url.CreateAbsoluteUri(SafeguardUrl.CreateSecureDataSession(service), new PortalUrls());
                Assert.StartsWith("https://portal.example.org/app/link?id=", link.AbsoluteUri);

                // Secure mail token: long tokens are cut into segments of 250 characters; the hash covers its fields, the conversation and the public-link flag included.
                string token = SecureMailToken.Create(EmailAddress.Parse("sender@example.org"), address, new string('s', 200), null, 2, false, service, new Trace("Tests.SecureMailToken"));
                // The 200-character subject makes the encoded token longer than 250 characters, so
                // a slash separator appears at index 250.
                Assert.Equal('/', token[250]);
                // The slashes are removed so the segments join back into one URL token before
                // decoding.
                using (var reader = new BinaryReader(new MemoryStream(HttpServerUtility.UrlTokenDecode(token.Replace("/", string.Empty)))))
                {
                    Assert.Equal(6, reader.ReadInt32());
                    byte[] iv = reader.ReadBytes(8), hash = reader.ReadBytes(20);
                    string sender = reader.ReadString(), recipient = reader.ReadString(), subject = reader.ReadString();
                    long ticks = reader.ReadInt64();
                    int replies = reader.ReadInt32();
                    string conversation = reader.ReadString();
                    // The conversation comes out as four characters even though the token was
                    // created without one.
                    Assert.Equal(4, conversation.Length);
                    Assert.Equal(0, reader.ReadByte());
                    // The stored subject is 127 characters long, not 200, so the subject is cut
                    // short before it is signed.
                    Assert.Equal(127, subject.Length);
                    // Rebuilds the signed text by joining the fields as strings, using default
                    // formatting for ticks, the reply count and the false flag. It is then hashed
                    // with the HMAC derived from the token's IV.
                    Func<string, byte[]> hashOf = s => service.GetHMAC(iv).ComputeHash(Encoding.UTF8.GetBytes(sender + recipient + s + ticks + replies + conversation + false));
                    Assert.Equal(hash, hashOf(subject));
                    // Adding one character changes the hash, which shows the subject is part of
                    // the signed text.
                    Assert.NotEqual(hash, hashOf(subject + "x"));
                }
            }
        }
    }
}
