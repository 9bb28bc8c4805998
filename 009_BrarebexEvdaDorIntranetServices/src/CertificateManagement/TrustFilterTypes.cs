using System;

namespace Brarebex.EvdaDor.IntranetServices.CertificateManagement
{
    /// <summary>
    /// Defines which rules are considered for enumeartion of third party Certificate Authorities.
    /// </summary>
    [Flags]
    public enum TrustFilterTypes
    {
        /// <summary>
        /// No filter (returns always an empty list).
        /// </summary>
        None = 0,
        /// <summary>
        /// Considers all Trust Chain rules added by system administrators (servers object).
        /// </summary>
        Static = 1,

        /// <summary>
        /// Considers all Trust Chain rules added by standard users (Outlook).
        /// </summary>
        Dynamic = 2
    }
}
