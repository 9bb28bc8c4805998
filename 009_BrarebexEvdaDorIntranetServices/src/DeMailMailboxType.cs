namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// Describes the type of a de-mail mailbox.
    /// </summary>
    public enum DeMailMailboxType
    {
        /// <summary>
        /// No mailbox type.
        /// </summary>
        None = 0,

        /// <summary>
        /// A mailbox for an individual.
        /// </summary>
        Individual = 1,

        /// <summary>
        /// A mailbox for a group.
        /// </summary>
        Group = 2,
    }
}
