using System;
using System.Collections.Generic;

namespace Brarebex.EvdaDor.IntranetServices.WindowsCA
{
    /// <summary>
    /// Contains information about the publice key services and certificates available from Active Directory.
    /// </summary>
    [Serializable]
    public class PublicKeyServicesSummary
    {
        /// <summary>
        /// Gets or sets the enrollment services including certificates available from active directory.
        /// </summary>
        public IList<EnrollmentServiceInfo> EnrollmentServices { get; set; }

        /// <summary>
        /// Gets or sets the status of the connection.
        /// </summary>
        public PublicKeyServicesStatus Status { get; set; }
    }
}
