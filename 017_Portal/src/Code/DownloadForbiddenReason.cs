namespace Portal.Code
{
    /// <summary>
    /// Why a download was refused with 403; sent in the X-EvdaDorFailureReason header.
    /// </summary>
    public enum DownloadForbiddenReason
    {
        /// <summary>
        /// The file is held in quarantine.
        /// </summary>
        Quarantined,

        /// <summary>
        /// The link names no recipient, but personalized links are required.
        /// </summary>
        NotPersonalized,
    }
}
