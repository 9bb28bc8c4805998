namespace Brarebex.EvdaDor.Security.Cryptography
{
    /// <summary>
    /// Defines how much of a partner's settings should be part of the partner's settings hash signature.
    /// </summary>
    public enum PartnerSettingsHashCoverage
    {
        /// <summary>
        /// No partner settings will be encoded in the partner's settings hash signature.
        /// </summary>
        None,
        /// <summary>
        /// The complete set of partner settings will be part of the partner's settings has signature.
        /// </summary>
        Full,

        /// <summary>
        /// Only the content filter set on a partner will be encoded in the partner's settings hash signature.
        /// </summary>
        ContentFilterSetOnly,

        /// <summary>
        /// Only the content filter set + the symmetric encryption password on a partner will be encoded in the partner's settings hash signature.
        /// </summary>
        ContentFilterSetWithSymmetricEncryptionPassword
    }
}
