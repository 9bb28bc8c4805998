/*
 * Exception for a failed OpenKeys certificate lookup. It keeps the address, HTTP status and reason
 * phrase as properties and also builds them into its message.
 */
using System;
using System.Net;

using JetBrains.Annotations;

using Brarebex.Net;

namespace Brarebex.EvdaDor.Security.Exceptions
{
    /// <summary>
    /// OpenKeys answered a certificate lookup with an error status.
    /// </summary>
    [Serializable]
    public class OpenKeysGetCertificateException : Exception
    {
        public EmailAddress Address { get; }

        public HttpStatusCode StatusCode { get; }

        public string ReasonPhrase { get; }

        /// <summary>
        /// The status is shown as a number. For example, 404 with reason "Not Found" ends the
        /// message with "HTTP status code 404 (Not Found)."
        /// </summary>
        public OpenKeysGetCertificateException([NotNull] EmailAddress address, HttpStatusCode statusCode, string reasonPhrase)
            : base($"The certificates of {address} could not be retrieved from OpenKeys. HTTP status code {(int)statusCode} ({reasonPhrase}).")
        {
            Address = address;
            StatusCode = statusCode;
            ReasonPhrase = reasonPhrase;
        }
    }
}
