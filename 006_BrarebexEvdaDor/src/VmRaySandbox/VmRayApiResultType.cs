namespace Brarebex.EvdaDor.VmRaySandbox
{
    /// <summary>
    /// Defines the result state of the VmRay sandbox API.
    /// </summary>
    public enum VmRayApiResultType
    {
        /// <summary>
        /// No state set. This member should not be used.
        /// </summary>
        None,

        /// <summary>
        /// Indicates that no problem occured while contacting the sandbox API.
        /// </summary>
        Ok,

        /// <summary>
        /// Indicates that a problem occured while contacting the sandbox API (e.g. invalid authentication).
        /// </summary>
        Error
    }
}
