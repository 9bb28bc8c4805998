using System;

namespace Brarebex.EvdaDor.Licensing
{
    /// <summary>
    /// The installed licence and the features it grants.
    /// </summary>
    public interface ILicenseService
    {
        /// <summary>
        /// Loads the licence from the given file.
        /// </summary>
        void Initialize(string licenseFile);

        LicenseState LicenseStatus { get; }

        Feature LargeFileTransfer { get; }

        DateTime? CyrenServicesExpireOn { get; }

        string ContactNumber { get; }

        ApiKey ApiKey { get; }
    }
}
