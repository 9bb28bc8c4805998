namespace Brarebex.EvdaDor.TextMessaging
{
    /// <summary>
    /// Defines how authentication should be done with a web service.
    /// </summary>
    public enum HttpAuthenticationType
    {
        /// <summary>
        /// No authentication will be done.
        /// </summary>
        None,

        /// <summary>
        /// Basic HTTP authentication. Your username and password are encoded and transmitted in an HTTP header
        /// named "Authentication".
        /// This is only safe when used with a encrypted communication channel (e.g. HTTPS). Most the other data
        /// should become part of the URL and will then appear in most log files.
        /// </summary>
        Basic,

        /// <summary>
        /// Pseudo-authentication. Your username and password will be part of the target URL. It is recommended
        /// to use an HTTPS URL for security-critical applications.
        /// </summary>
        ViaHttpGet
    }
}
