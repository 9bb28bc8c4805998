namespace Brarebex.EvdaDor.Diagnostics
{
    /// <summary>
    /// The severity of an issue.
    /// </summary>
    public enum Severity
    {
        /// <summary>
        /// There is no problem.
        /// </summary>
        None,

        /// <summary>
        /// The issue informs only, for example that a problem was solved.
        /// </summary>
        Information,

        /// <summary>
        /// A setting should be checked.
        /// </summary>
        Settings,

        Warning,

        Error
    }
}
