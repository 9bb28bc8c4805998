namespace Brarebex.EvdaDor.Licensing
{
    /// <summary>
    /// The state of the license of the installation.
    /// </summary>
    public enum LicenseServiceStatus
    {
        /// <summary>
        /// No license is installed.
        /// </summary>
        NotAvailable,

        /// <summary>
        /// A valid license is installed.
        /// </summary>
        Available,

        /// <summary>
        /// A license is installed, but it must be activated.
        /// </summary>
        ActivationRequired
    }
}
