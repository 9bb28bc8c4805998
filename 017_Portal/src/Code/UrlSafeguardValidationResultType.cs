namespace Portal.Code
{
    /// <summary>
    /// None is 0, so a default or uninitialized value reads as a failure caused by an unknown
    /// exception, not as a success.
    /// </summary>
    public enum UrlSafeguardValidationResultType
    {
        /// <summary>
        /// Indicates that the validation failed cause of an unknown exception.
        /// </summary>
        None = 0,

        /// <summary>
        /// The URL is known by malicious sites / malware and can cause danger.
        /// </summary>
        UrlIsMalicious,

        /// <summary>
        /// The validation services are unavailable and mails cannot be sent on this account.
        /// </summary>
        ValidationServicesUnavailable,
        /// <summary>
        /// No id was passed in the request (e.q. /safeguard?)
        /// </summary>
        NoLinkId,

        /// <summary>
        /// The given id cannot be decoded into an URL (e.q. /safeguard?id=....$%[)
        /// </summary>
        InvalidLinkId,

        /// <summary>
        /// The validation went into an endless loop. 
        /// </summary>
        TooManyRedirects,

        /// <summary>
        /// The consultation of the validation services took too long.
        /// </summary>
        Timeout,

        /// <summary>
        /// The URL is not valid anymore.
        /// </summary>
        LinkDeactivated,

        /// <summary>
        /// The URL is longer than 2048.
        /// </summary>
        LinkTooLong
    }
}
