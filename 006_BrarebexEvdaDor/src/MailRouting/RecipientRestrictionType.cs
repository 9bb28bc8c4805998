namespace Brarebex.EvdaDor.MailRouting
{
    /// <summary>
    /// The recipients an address rewriting rule applies to.
    /// </summary>
    public enum RecipientRestrictionType
    {
        /// <summary>
        /// Every recipient, cached under the catch-all pattern "*".
        /// </summary>
        ForEveryone = 0,

        /// <summary>
        /// Recipients matching the rule's custom pattern, such as "*@example.com".
        /// </summary>
        ForDomain = 1,

        /// <summary>
        /// Recipients at De-Mail addresses or domains, kept in a bucket of their own.
        /// </summary>
        ForDemail = 2
    }
}
