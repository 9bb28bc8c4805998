namespace Brarebex.EvdaDor.UserManagement
{
    /// <summary>
    /// Specifies the possible update types of a <see cref="AttributeMemberUpdate"/>.
    /// </summary>
    public enum UpdateType
    {
        /// <summary>
        /// Indicates that nothing should be done for the selected member.
        /// </summary>
        None,

        /// <summary>
        /// Indicates that a "set" update should be applied for the selected member.
        /// </summary>
        Set,

        /// <summary>
        /// Indicates that a "remove" update should be applied for the selected member.
        /// </summary>
        Remove
    }
}
