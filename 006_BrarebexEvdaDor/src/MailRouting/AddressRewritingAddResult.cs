namespace Brarebex.EvdaDor.MailRouting
{
    /// <summary>
    /// The outcome of adding an address rewriting rule.
    /// </summary>
    public enum AddressRewritingAddResult
    {
        Success,

        /// <summary>
        /// The external address already maps back to another internal address.
        /// </summary>
        ExternalAddressIsAlreadyRewritten,

        /// <summary>
        /// The internal address already has another rule for the same recipients.
        /// </summary>
        InternalAddressAlreadyRewritten
    }
}
