/*
 * Builds a signed, URL-safe token carrying sender, recipient, subject, expiry, reply limit, an
 * optional conversation identifier and a public-link flag. Create draws a random 8-byte IV, gets
 * an HMAC keyed by it from the secure data service, and hashes the field values joined as one
 * string. It then writes the version, IV, hash and fields in a fixed order, URL-token encodes the
 * bytes and splits the result with Segmentize. The conversation identifier comes from the same
 * generator and is written only when maxReplyCount is positive.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using InfiniTec.Diagnostics;
using Brarebex.Net;
using Brarebex.EvdaDor;
using Brarebex.EvdaDor.Security;

namespace Brarebex.EvdaDor.WebPortal
{
    public static class SecureMailToken
    {
        private const byte SecureTokenVersion = 6;

        private const int MaxLegacyLinkLength = 250;

        private const int MaxSubjectLength = 127;

        private const string ConversationIdentifierCharacters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        public static string Create(EmailAddress senderAddress, EmailAddress recipientAddress, string subject, DateTime? expirationDate, int maxReplyCount, bool isPublicLink, ISecureDataService secureDataService, Trace trace)
        {
            string result;
            using (var stream = new MemoryStream())
            using (var rng = RandomNumberGenerator.Create())
            {
                var writer = new BinaryWriter(stream);
                var iv = new byte[8];

                rng.GetBytes(iv);

                var hmac = secureDataService.GetHMAC(iv);
                var outputRecipient = recipientAddress.Address;
                // The shortened subject is used for both the hash and the written field, so the
                // two stay equal.
                subject = subject.WithMaxLength(MaxSubjectLength);

                trace.Verbose("IV: {0}\nSubject: {1}\nRecipient: {2}\nSender: {3}\nExpiration date: {4}\nMax replies: {5}",
                              iv.ToHexString(),
                              subject,
                              outputRecipient,
                              senderAddress.Address,
                              (object)expirationDate ?? "None",
                              maxReplyCount);
                var conversationIdentifier = maxReplyCount > 0 ? CreateConversationIdentifier(rng) : null;
                // A missing expiry adds 0 ticks to the hash input, a null conversation identifier
                // adds nothing, and the flag adds its text form, such as True.
                var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(senderAddress.Address + outputRecipient + subject + expirationDate.GetValueOrDefault().Ticks.ToString() + maxReplyCount.ToString() + conversationIdentifier + isPublicLink));

                writer.WriteVersion(SecureTokenVersion);
                writer.Write(iv);
                writer.Write(hash);
                writer.Write(senderAddress.Address);
                writer.Write(outputRecipient);
                writer.Write(subject);
                // A missing expiry is written as 0 ticks, the same value the hash uses.
                writer.Write(expirationDate?.ToUniversalTime().Ticks ?? 0);
                writer.Write(maxReplyCount);

                if (maxReplyCount > 0)
                {
                    trace.Verbose("Conversation id: {0}", conversationIdentifier);
                    writer.Write(conversationIdentifier);
                }
                writer.Write((byte)(isPublicLink ? 1 : 0));

                writer.Flush();
                trace.Verbose("Hash: {0}", hash.ToHexString());

                result = Segmentize(HttpServerUtility.UrlTokenEncode(stream.ToArray()));

                trace.Verbose("Final token: {0}", result);
            }

            return result;
        }

        private static string Segmentize(string input)
        {
            if (input.IsNullOrEmpty())
            {
                return input;
            }

            // A token of up to 250 characters is returned without slashes.
            if (input.Length <= MaxLegacyLinkLength)
            {
                return input;
            }

            var stringBuilder = new StringBuilder(input);
            // Each slash lengthens the builder, so later segments hold 249 characters: a
            // 600-character input splits into 250, 249 and 101 characters.
            for (var i = MaxLegacyLinkLength; i < stringBuilder.Length; i += MaxLegacyLinkLength)
            {
                stringBuilder.Insert(i, '/');
            }

            return stringBuilder.ToString();
        }

        private static string CreateConversationIdentifier(RandomNumberGenerator rng)
        {
            var idBytes = new byte[4];
            rng.GetBytes(idBytes);

            // Each random byte picks one of 62 characters by remainder, so byte 200 gives index
            // 14, which is 'o'.
            return new string(idBytes.Select(b => ConversationIdentifierCharacters[b % ConversationIdentifierCharacters.Length]).ToArray());
        }
    }
}
