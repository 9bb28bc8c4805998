namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Describes settings for header matching.
    /// </summary>
    public class HeaderMatch
    {
        /// <summary>
        /// The name of a header that should match.
        /// </summary>
        public string HeaderName { get; set; }

        /// <summary>
        /// The value that should match a specific header.
        /// </summary>
        public string Value { get; set; }
    }
}
