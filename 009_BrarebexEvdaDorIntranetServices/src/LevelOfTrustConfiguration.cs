using System;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// The settings of the level of trust.
    /// </summary>
    [Serializable]
    public class LevelOfTrustConfiguration
    {
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether only mails of authenticated senders change the level of trust.
        /// </summary>
        public bool IsSenderAuthenticationRequired { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the issue about the required authentication option has been dismissed.
        /// </summary>
        public bool HasRequiredAuthenticationOptionIssueBeenDismissed { get; set; }
    }
}
