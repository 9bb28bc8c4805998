namespace Brarebex.EvdaDor.MailValidation
{
    /// <summary>
    /// Decides what happens when a standard rule is generated and a rule of the same name exists.
    /// </summary>
    public enum CreateRuleBehavior
    {
        /// <summary>
        /// The existing rule is kept and the standard rule is not created.
        /// </summary>
        SkipExisting,

        /// <summary>
        /// The existing rule is replaced by the standard rule.
        /// </summary>
        ReplaceExisting,

        /// <summary>
        /// The standard rule is created in addition to the existing rule.
        /// </summary>
        CreateAlways
    }
}
