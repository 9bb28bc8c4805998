namespace Brarebex.EvdaDor.MailRouting
{
    /// <summary>
    /// What happens to inbound mail sent to the external address of a rewriting rule.
    /// </summary>
    public enum InboundMailRewritingBehavior
    {
        /// <summary>
        /// Inbound mail is not rewritten; the external address maps back to no internal address.
        /// </summary>
        None = 0,

        /// <summary>
        /// Inbound mail to the external address is rewritten back to the rule's internal address.
        /// </summary>
        ReverseRewriteMail = 1,

        /// <summary>
        /// Inbound mail to the external address is rewritten to the rule's alternative internal address.
        /// </summary>
        OnlyRewriteMail = 2
    }
}
