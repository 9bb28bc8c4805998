/*
 * Signs a fixed sample mail with DKIM using an RSA or an Ed25519 key, then checks that the
 * signature verifies, that later edits give the matching failure, and that canonicalization
 * produces the expected body hash and header text. SignAsync builds a provider with
 * CreateProvider, signs and serializes the mail. BodyHashOf and VerifyAsync parse the signed text
 * back. VerifyAsync swaps the static Dns.Instance for KeyRecordDns, which publishes the two
 * selectors' public keys, and restores it afterwards. The RSA key is created once for the class
 * and used both for signing and for the published record.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Brarebex.EvdaDor.Dmarc;
using Brarebex.EvdaDor.MailValidation;
using Brarebex.EvdaDor.Net.Smtp;
using Brarebex.EvdaDor.Net.Smtp.Dmarc;
using Brarebex.EvdaDor.Security.Cryptography;
using Brarebex.Net;
using Brarebex.Security.Cryptography.Keys;
using InfiniTec.Diagnostics;
using Xunit;

namespace Security.Tests.Dkim
{
    public class DkimTests
    {
        private const string Domain = "football.example.com";

        /// <summary>
        /// The body has a double space, a trailing space and three trailing empty lines, so the
        /// simple and relaxed body forms differ.
        /// </summary>
        private const string MailText =
            "From: Joe SixPack <joe@football.example.com>\r\n" +
            "To: Suzie Q <suzie@shopping.example.net>\r\n" +
            "Subject: Is dinner ready?\r\n" +
            "Date: Fri, 11 Jul 2003 21:00:37 -0700\r\n" +
            "Message-ID: <20030712040037.46341.5F8J@football.example.com>\r\n" +
            "\r\n" +
            "Hi.\r\n\r\nWe lost the game.  Are you hungry yet? \r\n\r\nJoe.\r\n\r\n\r\n";

        // RFC 8463, appendix A: the private key seed and the public key published for it.
        private const string Ed25519Seed = "nWGxne/9WmC6hEr0kuwsxERJxWl7MmkZcDusAxyuf2A=";
        private const string Ed25519PublicKey = "11qYAYKxCrfVS/7TyWQHOg7hcvPapiMlrwIaaPcHURo=";

        /// <summary>
        /// A static field, so the private key used for signing and the public key served by
        /// KeyRecordDns always come from the same generated pair.
        /// </summary>
        private static readonly RSAParameters RsaKey = CreateRsaKey();

        private static RSAParameters CreateRsaKey()
        {
            using (var rsa = RSA.Create())
            {
                rsa.KeySize = 1024;
                return rsa.ExportParameters(true);
            }
        }

        /// <summary>
        /// Answers only rsa._domainkey and ed._domainkey under Domain; every other name gets
        /// NoSuchDomain. The cancellation token and the DNSSEC flag are ignored.
        /// </summary>
        private sealed class KeyRecordDns : IDns
        {
            public Task<DnsResult<string>> TryGetTextEntriesAsync(string domain, CancellationToken cancellationToken, bool disableDnsSec)
            {
                // Nests DER values from Der and Int around RsaKey's modulus and exponent; the
                // record carries the result in base64 after p=.
                var rsaPublic = Der(0x30, Der(0x30, new byte[] { 6, 9, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 1, 1, 1 }, new byte[] { 5, 0 }),
                    Der(0x03, new byte[] { 0 }, Der(0x30, Int(RsaKey.Modulus), Int(RsaKey.Exponent))));
                var record = domain == "rsa._domainkey." + Domain ? "v=DKIM1; k=rsa; p=" + Convert.ToBase64String(rsaPublic)
                    : domain == "ed._domainkey." + Domain ? "v=DKIM1; k=ed25519; p=" + Ed25519PublicKey
                    : null;
                return Task.FromResult(record == null ? new DnsResult<string>(domain, DnsStatusCode.NoSuchDomain) : new DnsResult<string>(domain, new[] { record }));
            }
        }

        /// <summary>
        /// Concatenates the parts and prefixes the tag and a length: one byte below 0x80, 0x81 plus
        /// one byte up to 0xFF, otherwise 0x82 plus two bytes. For example, 129 content bytes give
        /// the length bytes 0x81 0x81.
        /// </summary>
        private static byte[] Der(byte tag, params byte[][] parts)
        {
            var content = parts.SelectMany(p => p).ToArray();
            var length = content.Length < 0x80 ? new[] { (byte)content.Length }
                : content.Length < 0x100 ? new byte[] { 0x81, (byte)content.Length }
                : new byte[] { 0x82, (byte)(content.Length >> 8), (byte)content.Length };
            return new[] { tag }.Concat(length).Concat(content).ToArray();
        }

        /// <summary>
        /// Prepends a zero byte when the first byte has its top bit set, so the integer reads as
        /// non-negative. A 128-byte value starting at 0x80 or above therefore becomes 129 content
        /// bytes and is written as 0x02 0x81 0x81 followed by the bytes.
        /// </summary>
        private static byte[] Int(byte[] value) => Der(0x02, value[0] >= 0x80 ? new byte[] { 0 } : new byte[0], value);

        private static DkimSignatureProvider CreateProvider(string algorithm)
        {
            if (algorithm == "ed25519")
            {
                // The selector "ed" and Domain must match the name KeyRecordDns answers, or
                // verification finds no key.
                return new DkimEdDsaSignatureProvider(Ed25519.FromPrivateKey(Convert.FromBase64String(Ed25519Seed)), "ed", Domain);
            }

            // PKCS#1 RSAPrivateKey, DER encoded.
            var pkcs1 = Der(0x30, Int(new byte[] { 0 }), Int(RsaKey.Modulus), Int(RsaKey.Exponent), Int(RsaKey.D), Int(RsaKey.P), Int(RsaKey.Q),
                Int(RsaKey.DP), Int(RsaKey.DQ), Int(RsaKey.InverseQ));
            // The leading Int(0) is the version field of the PKCS#1 structure. The selector "rsa"
            // pairs with KeyRecordDns's RSA record.
            return new DkimRsaSignatureProvider(new Asn1RsaPrivateKey(new BinaryReader(new MemoryStream(pkcs1))), "rsa", Domain);
        }

        private static async Task<string> SignAsync(string algorithm, DkimCanonicalization canonicalization, string mailText = MailText)
        {
            var mail = new Mail(new MemoryStream(Encoding.ASCII.GetBytes(mailText)));
            // The same canonicalization is passed for both canonicalization arguments, so each
            // case tests one mode throughout.
            await new DkimSigner(new[] { CreateProvider(algorithm) }, canonicalization, canonicalization).SignAsync(mail);
            var output = new MemoryStream();
            await mail.SerializeAsync(output);
            return Encoding.ASCII.GetString(output.ToArray());
        }

        private static async Task<DkimSignatureFailures> VerifyAsync(string signedMail)
        {
            var mail = new Mail(new MemoryStream(Encoding.ASCII.GetBytes(signedMail)));
            // Also asserts that signing actually added a DKIM-Signature header.
            Assert.True(mail.Headers.TryGetHeader(DkimHeader.Definition, out var header));
            var systemDns = Dns.Instance;
            // Dns.Instance is process-wide, so the stub stays in force for the whole verification.
            Dns.Instance = new KeyRecordDns();
            try
            {
                var result = await new DkimVerifier(header, new Trace("dkim"), DkimDnsKeyResolver.Default).VerifyAsync(mail, CancellationToken.None);
                return result.Status;
            }
            finally
            {
                // Restored in finally, so a failed verification does not leave the stub in place
                // for later tests.
                Dns.Instance = systemDns;
            }
        }

        private static byte[] BodyHashOf(string signedMail)
        {
            var mail = new Mail(new MemoryStream(Encoding.ASCII.GetBytes(signedMail)));
            Assert.True(mail.Headers.TryGetHeader(DkimHeader.Definition, out var header));
            // Reads the bh tag straight from the parsed header, with no verification.
            return header.BodyHash;
        }

        private static byte[] Sha256(string text)
        {
            using (var sha256 = SHA256.Create())
            {
                return sha256.ComputeHash(Encoding.ASCII.GetBytes(text));
            }
        }

        /// <summary>
        /// Traced for simple: the three trailing CRLFs shrink to one, and the inner spaces stay.
        /// Relaxed also folds "game.  Are" to a single space and drops the space before the line
        /// end.
        /// </summary>
        [Theory]
        [InlineData("rsa", DkimCanonicalization.Simple, "Hi.\r\n\r\nWe lost the game.  Are you hungry yet? \r\n\r\nJoe.\r\n")]
        [InlineData("rsa", DkimCanonicalization.Relaxed, "Hi.\r\n\r\nWe lost the game. Are you hungry yet?\r\n\r\nJoe.\r\n")]
        [InlineData("ed25519", DkimCanonicalization.Simple, "Hi.\r\n\r\nWe lost the game.  Are you hungry yet? \r\n\r\nJoe.\r\n")]
        [InlineData("ed25519", DkimCanonicalization.Relaxed, "Hi.\r\n\r\nWe lost the game. Are you hungry yet?\r\n\r\nJoe.\r\n")]
        public async Task SignedMail_Verifies_WithBodyHashOfCanonicalBody(string algorithm, DkimCanonicalization canonicalization, string canonicalBody)
        {
            string signed = await SignAsync(algorithm, canonicalization);

            Assert.Equal(Sha256(canonicalBody), BodyHashOf(signed));
            Assert.Equal(DkimSignatureFailures.None, await VerifyAsync(signed));
        }

        /// <summary>
        /// Body edits must show up as BodyUnverified. Editing Subject, a signed header, must show
        /// up as HeaderUnverified, for both algorithms and both modes.
        /// </summary>
        [Theory]
        [InlineData("rsa", DkimCanonicalization.Simple, "We lost", "We won", DkimSignatureFailures.BodyUnverified)]
        [InlineData("ed25519", DkimCanonicalization.Relaxed, "We lost", "We won", DkimSignatureFailures.BodyUnverified)]
        [InlineData("rsa", DkimCanonicalization.Relaxed, "Subject: Is dinner", "Subject: Is lunch", DkimSignatureFailures.HeaderUnverified)]
        [InlineData("ed25519", DkimCanonicalization.Simple, "Subject: Is dinner", "Subject: Is lunch", DkimSignatureFailures.HeaderUnverified)]
        public async Task ChangedAfterSigning_FailsWithTheRightFailure(string algorithm, DkimCanonicalization canonicalization, string original, string changed, DkimSignatureFailures expected)
        {
            string signed = await SignAsync(algorithm, canonicalization);

            // Each original string occurs once in the signed text, so exactly one place changes.
            Assert.Equal(expected, await VerifyAsync(signed.Replace(original, changed)));
        }

        [Fact]
        public async Task RelaxedHeaderCanonicalization_EndsEachSignedHeaderWithCrLf()
        {
            // Other verifiers hash the headers with CRLF line ends, whatever the platform's new line.
            var mail = new Mail(new MemoryStream(Encoding.ASCII.GetBytes(MailText)));
            var output = new MemoryStream();
            await new DkimSigner(new[] { CreateProvider("rsa") }, DkimCanonicalization.Relaxed, DkimCanonicalization.Relaxed)
                .CanonicalizeHeaderAsync(mail.Headers, output, new[] { "DKIM-Signature: v=1; b=" });

            // Signed headers come out lowercased with no space after the colon. They follow the
            // order subject, from, date, message-id, and To is not included. The given signature
            // header comes last, with no CRLF after it.
            Assert.Equal("subject:Is dinner ready?\r\nfrom:Joe SixPack <joe@football.example.com>\r\n" +
                "date:Fri, 11 Jul 2003 21:00:37 -0700\r\nmessage-id:<20030712040037.46341.5F8J@football.example.com>\r\n" +
                "dkim-signature:v=1; b=", Encoding.ASCII.GetString(output.ToArray()));
        }

        [Fact]
        public void HeadersWithoutSignatureBodyHashOrSignedHeaders_AreCompared()
        {
            // Carries no b, bh or h tags. Equal tags must compare as equivalent, and an added bh
            // must make them differ.
            var header = DkimHeader.Parse("v=1; a=rsa-sha256; d=example.com; s=sel");

            Assert.True(header.IsEquivalent(DkimHeader.Parse("v=1; a=rsa-sha256; d=example.com; s=sel")));
            Assert.False(header.IsEquivalent(DkimHeader.Parse("v=1; a=rsa-sha256; d=example.com; s=sel; bh=AAAA")));
        }

        /// <summary>
        /// Text is 1023 lines of 80 bytes plus 77 bytes, 81917 in all, so the first three bytes of
        /// the end complete the piece. The first two cases split a run of empty lines that must
        /// still shrink to one CRLF. The third splits before a bare CR, which is not a line end and
        /// must be kept as is.
        /// </summary>
        [Theory]
        [InlineData(DkimCanonicalization.Simple, "\r\n\r\n\r\n", "\r\n")]
        [InlineData(DkimCanonicalization.Relaxed, "\r\n\r\n\r\n", "\r\n")]
        [InlineData(DkimCanonicalization.Simple, "\r\n\ry\r\n", "\r\n\ry\r\n")]
        public async Task LargeBody_LineEndsSplitAcrossCopyBuffers_AreCanonicalized(DkimCanonicalization canonicalization, string end, string canonicalEnd)
        {
            // The body is copied in pieces of 81920 bytes; the first piece ends after the third byte of the end.
            string text = string.Concat(Enumerable.Repeat(new string('x', 78) + "\r\n", 1023)) + new string('x', 77);
            // Keeps the headers up to and including the blank line that separates them from the
            // body, then appends the large body.
            string signed = await SignAsync("rsa", canonicalization, MailText.Substring(0, MailText.IndexOf("\r\n\r\n") + 4) + text + end);

            Assert.Equal(Sha256(text + canonicalEnd), BodyHashOf(signed));
        }
    }
}
