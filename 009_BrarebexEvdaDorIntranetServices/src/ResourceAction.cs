namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// Actions of a resource
    /// </summary>
    public enum ResourceAction
    {
        /// <summary>
        /// Numbering starts at 1, so the default zero matches no action.
        /// </summary>
        Read = 1,

        Manage,

        Update,

        Delete
    }
}
