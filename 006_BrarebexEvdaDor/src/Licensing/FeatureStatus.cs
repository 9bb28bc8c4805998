namespace Brarebex.EvdaDor.Licensing
{
    /// <summary>
    /// Whether and how long a feature is licensed.
    /// </summary>
    public enum FeatureStatus
    {
        NotLicensed,

        /// <summary>
        /// Licensed without an end date.
        /// </summary>
        LicensedOnPersistentBasis,

        /// <summary>
        /// Licensed until <see cref="Feature.ValidTo"/>.
        /// </summary>
        LicensedOnTemporaryBasis,

        /// <summary>
        /// The licence of the feature ended on <see cref="Feature.ValidTo"/>.
        /// </summary>
        Expired
    }
}
