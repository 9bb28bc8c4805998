/*
 * Immutable pair telling whether an online license verification is required and when the last one
 * took place, if any.
 */
using System;

namespace Brarebex.EvdaDor.Licencing
{
    public class LicenseAlertModel
    {
        public bool IsOnlineVerificationRequired { get; }
        public DateTime? LastOnlineVerificationDate { get; }

        public LicenseAlertModel(bool isOnlineVerificationRequired, DateTime? lastOnlineVerificationDate)
        {
            IsOnlineVerificationRequired = isOnlineVerificationRequired;
            LastOnlineVerificationDate = lastOnlineVerificationDate;
        }
    }
}
