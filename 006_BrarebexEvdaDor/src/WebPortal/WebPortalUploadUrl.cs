namespace Brarebex.EvdaDor.WebPortal
{
    /// <summary>
    /// Selects which url of the web portal is shown in upload mails.
    /// </summary>
    public enum WebPortalUploadUrl
    {
        /// <summary>
        /// The url for internal use.
        /// </summary>
        Internal,

        /// <summary>
        /// The url for external use.
        /// </summary>
        External
    }
}
