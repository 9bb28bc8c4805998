namespace Brarebex.EvdaDor.Licensing
{
    /// <summary>
    /// The result of checking a licence document.
    /// </summary>
    public enum LicenseState
    {
        /// <summary>
        /// No licence document is installed.
        /// </summary>
        NoLicense,

        /// <summary>
        /// The licence is signed and in force.
        /// </summary>
        Valid,

        /// <summary>
        /// The licence was issued for an older version of the product.
        /// </summary>
        LicenseDateTooOld,

        /// <summary>
        /// The service contract ended before the date this version requires.
        /// </summary>
        ServiceContractExpired,

        /// <summary>
        /// The licence could not be read or its signature could not be checked.
        /// </summary>
        Error,

        /// <summary>
        /// The signature is missing or does not match the document.
        /// </summary>
        Modified
    }
}
