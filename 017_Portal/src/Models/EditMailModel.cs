/*
 * Holds the fields of a reply form and fills several of them from a URL-safe token passed to the
 * SecuredToken setter. The setter decodes the token and reads a version number and a versioned
 * sequence of fields from it. It then recomputes a keyed hash over those fields, using an HMAC
 * obtained from the resolved ISecureDataService, and compares that hash in constant time to the
 * one stored in the token. Only when they match are sender, recipient, subject, expiry, reply
 * limit, conversation id and public-link flag copied onto the model; otherwise the setter throws.
 * SetTrace must run before any token is assigned, because the setter uses the static trace
 * unconditionally.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Mvc;

using InfiniTec.Diagnostics;

using JetBrains.Annotations;

using Brarebex;
using Brarebex.Net;
using Brarebex.EvdaDor.Security;

namespace Portal.Models
{
    public sealed class EditMailModel
    {
        /// <summary>
        /// Byte count of the stored hash read from the token; if the HMAC yields a hash of another
        /// length, FixedTimeEquals returns false and the token is rejected.
        /// </summary>
        private const int HashLength = 20;
        /// <summary>
        /// Shared by every instance and left null until SetTrace is called.
        /// </summary>
        private static Trace _Trace;
        private string _SecuredToken;

        /// <summary>
        /// Sets the trace to use.
        /// </summary>
        /// <param name="trace">The trace.</param>
        public static void SetTrace(Trace trace)
        {
            _Trace = trace;
        }

        /// <summary>
        /// Gets or sets the attachments.
        /// </summary>
        /// <value>
        /// The attachments.
        /// </value>
        [PublicAPI]
        public string Attachments { get; set; }

        /// <summary>
        /// Gets or sets the sender address.
        /// </summary>
        /// <value>
        /// The sender.
        /// </value>
        [DataType(DataType.EmailAddress)]
        [Display(Name = nameof(Properties.Resources.MailReplyModel_Sender), ResourceType = typeof(Properties.Resources))]
        [PublicAPI]
        public EmailAddress Sender { get; set; }

        /// <summary>
        /// Gets or sets the recipient address.
        /// </summary>
        /// <value>
        /// The recipient.
        /// </value>
        [DataType(DataType.EmailAddress)]
        [Display(Name = nameof(Properties.Resources.MailReplyModel_Recipient), ResourceType = typeof(Properties.Resources))]
        [PublicAPI]
        public EmailAddress Recipient { get; set; }

        /// <summary>
        /// Gets or sets the subject.
        /// </summary>
        /// <value>
        /// The subject.
        /// </value>
        [DataType(DataType.Text)]
        [Display(Name = nameof(Properties.Resources.MailReplyModel_Subject), ResourceType = typeof(Properties.Resources))]
        [Required(ErrorMessageResourceName = nameof(Properties.Resources.MailReplyModel_MissingSubject), ErrorMessageResourceType = typeof(Properties.Resources))]
        [PublicAPI]
        public string Subject { get; set; }

        /// <summary>
        /// Gets or sets the secured token.
        /// </summary>
        /// <value>
        /// The secured token.
        /// </value>
        [PublicAPI]
        public string SecuredToken
        {
            get => _SecuredToken;
            set
            {
                using (TraceOperation _ = _Trace.StartOperation("Parsing secured token"))
                {
                    // A null or empty token is stored as is, and no other property changes.
                    if (value.IsNullOrEmpty())
                    {
                        _SecuredToken = value;
                        _Trace.Verbose("Secured token is null. Nothing to do.");
                        return;
                    }

                    var encryptedData = HttpServerUtility.UrlTokenDecode(value);

                    _Trace.Verbose("Parsing token.");

                    // Resolved through the MVC dependency resolver on each assignment of a
                    // non-empty token.
                    var service = DependencyResolver.Current.GetService<ISecureDataService>();

                    var stream = new BinaryReader(new MemoryStream(encryptedData));

                    // The returned version decides which fields follow in the stream below and
                    // which of them enter the hash.
                    int version = stream.EnsureVersion(6);

                    // The IV selects the HMAC from the service below; the bytes after it are the
                    // expected hash.
                    byte[] iv = stream.ReadBytes(8);
                    byte[] mac = stream.ReadBytes(HashLength);

                    string snd = stream.ReadString();
                    string rec = stream.ReadString();
                    string sub = stream.ReadString();

                    DateTime? expirationDate = null;
                    string conversationId = null;

                    // Versions 2 to 4 carry one extra byte here, which is read and discarded so
                    // the following fields line up.
                    if (version > 1 && version < 5)
                    {
                        // Removed attachment counts, but cannot remove it from the tokens, thus just skipping these bytes
                        stream.ReadByte();
                    }

                    int maxReplies = 0;

                    if (version > 2)
                    {
                        var ticks = stream.ReadInt64();
                        // Zero ticks means no expiry; any other value is read as UTC and converted
                        // to local time.
                        expirationDate = ticks == 0 ? (DateTime?)null : new DateTime(ticks, DateTimeKind.Utc).ToLocalTime();
                        maxReplies = stream.ReadInt32();

                        // The conversation id is present only when the token allows at least one
                        // reply.
                        if (maxReplies > 0)
                        {
                            conversationId = stream.ReadString();
                        }
                    }

                    bool isPublicLink = false;
                    // The flag is true only when the stored byte is exactly 1.
                    if (version > 3)
                    {
                        isPublicLink = stream.ReadByte() == 1;
                    }

                    // Logged before the hash is checked, so these values may come from a token
                    // that is then rejected.
                    _Trace.Verbose("IV: {0}\nSubject: {1}\nRecipient: {2}\nSender: {3}\nExpiration date: {4}\nMax replies: {5}\nConversation id: {6}", iv.ToHexString(), sub, rec, snd, expirationDate ?? (object)"None", maxReplies, conversationId);

                    var hmac = service.GetHMAC(iv);

                    // For version 6 with sender a, recipient b, subject s, no expiry, 3 replies,
                    // conversation id c1 and a public link, the hashed text is "abs03c1True": a
                    // missing expiry contributes 0 ticks and the bool contributes True. Versions 3
                    // to 5 append null, which adds nothing, so their conversation id and flag are
                    // not covered. Versions 1 and 2 hash only sender, recipient and subject.
                    byte[] data = version > 2 ? Encoding.UTF8.GetBytes(snd + rec + sub + expirationDate.GetValueOrDefault().Ticks + maxReplies + (version > 5 ? conversationId + isPublicLink : null)) : Encoding.UTF8.GetBytes(snd + rec + sub);

                    var result = hmac.ComputeHash(data, 0, data.Length);

                    if (FixedTimeEquals(result, mac))
                    {
                        _Trace.Verbose("Hash checks out. Token is okay.");
                        // The token's recipient becomes the sender of the reply, and the token's
                        // sender becomes its recipient.
                        Sender = EmailAddress.Parse(rec);
                        Recipient = EmailAddress.Parse(snd);

                        // A subject already set on the model is kept; the token's subject only
                        // fills an empty one.
                        if (sub.IsNotNullOrEmpty() && Subject.IsNullOrEmpty())
                        {
                            Subject = sub;
                        }

                        _SecuredToken = value;
                        ExpirationDate = expirationDate;
                        MaxReplies = maxReplies;
                        ConversationId = conversationId;
                        IsPublicLink = isPublicLink;

                        return;
                    }
                    // On mismatch, no property of the model has been changed when the exception is
                    // thrown.
                    _Trace.Verbose("The calculated hash does not match the expected value.\nExpected: {0}\nActual:  {1}", mac.ToHexString(), result.ToHexString());
                    throw new InvalidOperationException("The provided token is invalid.");
                }
            }
        }

        /// <summary>
        /// Compares two hashes without stopping at the first differing byte, so the time taken does
        /// not reveal where they diverge.
        /// </summary>
        private static bool FixedTimeEquals(byte[] left, byte[] right)
        {
            if (left.Length != right.Length) return false;

            int difference = 0;
            for (int i = 0; i < left.Length; i++)
            {
                // Each XOR is zero only for equal bytes, so OR-ing them leaves difference at zero
                // only if every pair matches; comparing 0x0F with 0x0E makes it 0x01.
                difference |= left[i] ^ right[i];
            }

            return difference == 0;
        }

        public bool IsPublicLink { get; set; }

        public string ConversationId { get; set; }
        public int MaxReplies { get; set; }
        public DateTime? ExpirationDate { get; set; }

        public long MaximumMailSize { get; set; }

        /// <summary>
        /// Gets or sets the mail body.
        /// </summary>
        /// <value>
        /// The body.
        /// </value>
        [DataType(DataType.MultilineText)]
        [Display(Name = nameof(Properties.Resources.MailReplyModel_Body), ResourceType = typeof(Properties.Resources))]
        [Required(ErrorMessageResourceName = nameof(Properties.Resources.RequiredAttribute_ValidationError), ErrorMessageResourceType = typeof(Properties.Resources))]
        [PublicAPI]
        [MaxLength(1 << 16, ErrorMessageResourceName = nameof(Properties.Resources.MailReplyModel_Body_TooLarge), ErrorMessageResourceType = typeof(Properties.Resources))]
        public string Body { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to inform the sender.
        /// </summary>
        /// <value>
        /// <c>true</c> if [inform sender]; otherwise, <c>false</c>.
        /// </value>
        [Display(Name = nameof(Properties.Resources.MailReplyModel_SetBccSender), ResourceType = typeof(Properties.Resources))]
        [PublicAPI]
        public bool BccSender { get; set; }

        /// <summary>
        /// Defines the threshold for large file enabling.
        /// </summary>
        /// <value>
        /// The large file threshold.
        /// </value>
        public long LargeFileThreshold { get; set; }

        public int RepliesUsed { get; set; }

        /// <summary>
        /// Parses the token through the SecuredToken setter, so an invalid token makes construction
        /// throw InvalidOperationException.
        /// </summary>
        public EditMailModel(string replyToken)
        {
            SecuredToken = replyToken;
        }

        /// <summary>
        /// Leaves every property at its default; a token can be assigned later through
        /// SecuredToken.
        /// </summary>
        [UsedImplicitly]
        public EditMailModel()
        {
        }
    }
}
