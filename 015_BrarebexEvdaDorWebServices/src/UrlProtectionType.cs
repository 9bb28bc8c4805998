namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// How the urls in a mail are protected.
    /// </summary>
    public enum UrlProtectionType
    {
        /// <summary>
        /// The urls are left unchanged.
        /// </summary>
        None,

        /// <summary>
        /// The urls are rewritten so that they are checked when they are visited.
        /// </summary>
        RewriteUrls,

        /// <summary>
        /// The urls are rewritten only to track that they are visited; they are not checked.
        /// </summary>
        RewriteTrackingLinkOnly
    }
}
