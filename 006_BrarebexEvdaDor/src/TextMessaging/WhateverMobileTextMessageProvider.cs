/*
 * Sends text messages through an HTTP gateway whose replies are name=value lines. A 200 reply
 * yields the "id" field as the message id. A 4xx reply becomes a delivery failure built from the
 * gateway's Errorcode and Errortext fields. Any other status fails with the HTTP code and
 * description.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.TextMessaging
{
    /// <summary>
    ///     Provider for text messages using a WhateverMobile SMS connection.
    /// </summary>
    /// <seealso cref="HttpTextMessageProvider" />
    [UsedImplicitly]
    internal sealed class WhateverMobileTextMessageProvider : HttpTextMessageProvider
    {
        /// <summary>
        /// At the start of each line, the name is the text up to the first '=' and the value is the
        /// rest up to a carriage return; "id=abc\r\nstatus=0" gives id as abc and status as 0.
        /// </summary>
        private static readonly Regex FieldExtractorRegex = new Regex("^(?<name>[^=]*?)=(?<value>[^\\r]*)",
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

            if (statusCode == HttpStatusCode.OK)
            {
                return ExtractFields(response)["id"];
            }

            // Covers status codes 400 through 499 inclusive.
            if ((int) statusCode >= 400 && (int) statusCode < 500)
            {
                IDictionary<string, string> fields = ExtractFields(response);

                // Errorcode must be present and must be an integer; otherwise the dictionary
                // lookup or int.Parse throws in place of the delivery exception.
                throw new NotificationDeliveryFailedException(RecipientAddress, int.Parse(fields["Errorcode"]), fields["Errortext"], ProfileName);
            }

            throw new NotificationDeliveryFailedException(RecipientAddress, (int) statusCode, statusDescription, ProfileName);
        }

        private static IDictionary<string, string> ExtractFields(HttpWebResponse response)
        {
            using (Stream stream = response.GetResponseStream())
            {
                // ReSharper disable once AssignNullToNotNullAttribute
                string payload = new StreamReader(stream).ReadToEnd();

                // Names are compared ignoring case, so "ID" satisfies the "id" lookup; two lines
                // whose names are equal under that comparison make ToDictionary throw.
                return FieldExtractorRegex.Matches(payload)
                                          .Cast<Match>()
                                          .Select(match => new {Name = match.Groups["name"].Value, Value = match.Groups["value"].Value})
                                          .ToDictionary(arg => arg.Name, arg => arg.Value, StringComparer.OrdinalIgnoreCase);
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
