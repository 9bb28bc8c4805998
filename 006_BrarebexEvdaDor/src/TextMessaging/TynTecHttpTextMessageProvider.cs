/*
 * Sends text messages through an HTTP gateway and turns its reply into a message id.
 * ProcessResponse accepts a reply only when the status description reads OK, ignoring case, then
 * reads the body and extracts the id that follows a MessageID(s) header line. Authentication is
 * passed via HTTP GET, and the maximum notification length is reported as 160.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Configuration;

namespace Brarebex.EvdaDor.TextMessaging
{
    /// <summary>
    ///     Provider for text messages using a TynTec SMS connection.
    /// </summary>
    /// <seealso cref="HttpTextMessageProvider" />
    [UsedImplicitly]
    internal sealed class TynTecHttpTextMessageProvider : HttpTextMessageProvider
    {                                         
        /// <summary>
        /// A lookbehind for the literal "MessageID(s):", optional whitespace and a newline; the
        /// named group then takes the next line up to a carriage return. For the body
        /// "MessageID(s):\n12345\r\n" the id is "12345".
        /// </summary>
        private static readonly Regex MessageIdExtractorRegex = new Regex("(?<=MessageID\\(s\\):\\s*\\n)(?<MessageId>.[^\\r]*)",
                                                                          RegexOptions.Multiline | RegexOptions.ExplicitCapture | RegexOptions.Compiled);
                                                                          

        /// <summary>
        ///     Processes the response from the SMS gateway.
        /// </summary>
        /// <param name="response">The <see cref="HttpWebResponse" /> containing the results.</param>
        /// <returns>The notification id assigned by the SMS gateway.</returns>
        protected override string ProcessResponse(HttpWebResponse response)
        {
            HttpStatusCode statusCode = response.StatusCode;
            string statusDescription = response.StatusDescription;

            // The check is made on the status description text, not the numeric code; the numeric
            // code is still passed to the exception.
            if (!"OK".Equals(statusDescription, StringComparison.OrdinalIgnoreCase))
            {
                throw new NotificationDeliveryFailedException(RecipientAddress, (int) statusCode, statusDescription, ProfileName);
            }

            using (Stream stream = response.GetResponseStream())
            {
                // ReSharper disable once AssignNullToNotNullAttribute
                string payload = new StreamReader(stream).ReadToEnd();

                // If the pattern does not match, the group's Value is an empty string, and that
                // empty string is returned as the id.
                return MessageIdExtractorRegex.Match(payload).Groups["MessageId"].Value;
            }
        }

        /// <summary>
        ///     Gets the type of the authentication.
        /// </summary>
        /// <value>The type of the authentication.</value>
        protected override HttpAuthenticationType AuthenticationType => HttpAuthenticationType.ViaHttpGet;

        /// <summary>
        ///     Gets the maximum length.
        /// </summary>
        /// <value>The maximum length.</value>
        public override int? MaximumNotificationLength => 160;
    }
}
