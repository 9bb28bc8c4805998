namespace Portal.Code
{
    public static class UploadLimits
    {
        /// <summary>
        /// Gets the limit of one MIME message when sending protected messages over the private channel.
        /// </summary>
        /// <remarks>
        /// The limit is 11264 kB (11 MB).
        /// </remarks>
        public const long MaxContentLength = 11264 * 1024;
    }
}
