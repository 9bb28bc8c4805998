namespace Brarebex.EvdaDor.VmRaySandbox
{
    /// <summary>
    /// Defines the possible analysis results of the VmRay sandbox.
    /// </summary>
    public enum SampleSeverity
    {
        /// <summary>
        /// No severity set. This member should not be used.
        /// </summary>
        None,

        /// <summary>
        /// Analysis result that states that is sample is malicious.
        /// </summary>
        Malicious,

        /// <summary>
        /// Analysis result that states that is sample is suspicious.
        /// </summary>
        Suspicious,

        /// <summary>
        /// Analysis result that states that is sample is not suspicious.
        /// </summary>
        NotSuspicious,

        /// <summary>
        /// Analysis result that states that is sample is blacklisted.
        /// </summary>
        Blacklisted,

        /// <summary>
        /// Analysis result that states that is sample is whitelisted.
        /// </summary>
        Whitelisted,

        /// <summary>
        /// Analysis result that states that is sample is unknown.
        /// </summary>
        Unknown
    }
}
