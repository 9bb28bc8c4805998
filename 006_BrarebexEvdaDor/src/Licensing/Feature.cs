using System;

namespace Brarebex.EvdaDor.Licensing
{
    /// <summary>
    /// A licensed feature of the product: for how many users and until when.
    /// </summary>
    public class Feature
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Feature"/> class.
        /// </summary>
        /// <param name="isGranted"><c>true</c> if a valid licence grants the feature.</param>
        /// <param name="licenseCount">The number of licensed users.</param>
        /// <param name="validTo">The end of the licence of the feature; null for none.</param>
        public Feature(bool isGranted, int licenseCount, DateTime? validTo)
        {
            LicenseCount = isGranted ? licenseCount : 0;
            ValidTo = isGranted ? validTo : null;

            if (!isGranted)
            {
                Status = FeatureStatus.NotLicensed;
            }
            else if (validTo == null)
            {
                Status = FeatureStatus.LicensedOnPersistentBasis;
            }
            else
            {
                Status = validTo.Value >= Time.Now() ? FeatureStatus.LicensedOnTemporaryBasis : FeatureStatus.Expired;
            }
        }

        public FeatureStatus Status { get; }

        /// <summary>
        /// Gets whether the feature may be used now.
        /// </summary>
        public bool IsLicensed => Status == FeatureStatus.LicensedOnPersistentBasis || Status == FeatureStatus.LicensedOnTemporaryBasis;

        public int LicenseCount { get; }

        public DateTime? ValidTo { get; }
    }

    /// <summary>
    /// The licence of the antispam feature.
    /// </summary>
    public class AntiSpamFeature : Feature
    {
        public AntiSpamFeature(bool isGranted, int licenseCount, DateTime? validTo)
            : base(isGranted, licenseCount, validTo)
        {
        }
    }
}
