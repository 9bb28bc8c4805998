namespace Portal.Code
{
    /// <summary>
    /// None means no malware was found, not that the URL wasn't scanned.
    /// </summary>
    public enum UrlScanResult
    {
        /// <summary>
        /// No malware was found in the url. 
        /// </summary>
        None,

        /// <summary>
        /// Malware was detected in the URL.
        /// </summary>
        MalwareDetected,
    }
}
