namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// Describes how de-mail addresses are generated.
    /// </summary>
    public enum DeMailAddressGenerationOption
    {
        /// <summary>
        /// No addresses are generated.
        /// </summary>
        None = 0,

        /// <summary>
        /// Addresses are generated automatically.
        /// </summary>
        Automatic = 1,

        /// <summary>
        /// Addresses are entered manually.
        /// </summary>
        Manual = 2,
    }
}
