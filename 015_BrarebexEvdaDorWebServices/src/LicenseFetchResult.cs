using System;
using System.Net;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Contains information about the request result.
    /// </summary>
    [Serializable]
    public class LicenseFetchResult
    {
        /// <summary>
        /// Initiatilizes a new instance of the <see cref="LicenseFetchResult"/> class.
        /// </summary>
        /// <param name="webExceptionStatus">The web request result.</param>
        public LicenseFetchResult(WebExceptionStatus webExceptionStatus)
        {
            // Used when the request failed below HTTP level; License, Signature, ContentType and
            // Result stay null and SignedOn stays default.
            WebExceptionStatus = webExceptionStatus;
        }

        /// <summary>
        /// Initiatilizes a new instance of the <see cref="LicenseFetchResult"/> class.
        /// </summary>
        /// <param name="content">The body of the response.</param>
        /// <param name="contentType">The content type of the response.</param>
        /// <param name="result">The returned http status code.</param>
        public LicenseFetchResult(string content, string contentType, HttpStatusCode result)
        {
            // An HTTP error response is reported as ProtocolError, and its body is kept as the
            // error message rather than as a license.
            WebExceptionStatus = WebExceptionStatus.ProtocolError;
            ErrorMessage = content;
            ContentType = contentType;
            Result = result;
        }

        /// <summary>
        /// Initiatilizes a new instance of the <see cref="LicenseFetchResult"/> class.
        /// </summary>
        /// <param name="license">The content of the response as a string.</param>
        /// <param name="signedOn">The date the license was signed on</param>
        /// <param name="signature">The signature of the response as a byte array.</param>
        public LicenseFetchResult(string license, DateTime signedOn, byte[] signature)
        {
            // Success always pairs with status 200; ErrorMessage and ContentType stay null.
            WebExceptionStatus = WebExceptionStatus.Success;
            License = license;
            SignedOn = signedOn;
            Signature = signature;
            // Result is set explicitly so callers can rely on a non-null status code on success.
            Result = HttpStatusCode.OK;
        }

        /// <summary>
        /// Gets the result of the webrequest for a new license
        /// </summary>
        public WebExceptionStatus WebExceptionStatus { get; set; }

        /// <summary>
        /// Gets the new license as a Base64 string.
        /// </summary>
        public string License { get; set; }

        /// <summary>
        /// Gets the date the license was signed on.
        /// </summary>
        public DateTime SignedOn { get; set; }

        /// <summary>
        /// Gets the signature of the result.
        /// </summary>
        public byte[] Signature { get; set; }

        /// <summary>
        /// Gets the error message that occurred if the request fails.<br />
        /// Is <b>null</b> if there is no message.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets the ContentType of the response from the server.<br />
        /// Is <b>null</b> if there is no ContentType.
        /// </summary>
        public string ContentType { get; set; }

        /// <summary>
        /// The HttpStatusCode of the respose.<br />
        /// Is <b>null</b> if there is no result.
        /// </summary>
        public HttpStatusCode? Result { get; set; }
    }
}
