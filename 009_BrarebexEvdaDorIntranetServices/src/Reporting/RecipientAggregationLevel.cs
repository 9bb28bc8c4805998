namespace Brarebex.EvdaDor.IntranetServices.Reporting
{
    /// <summary>
    /// Specifies the dimension detail to aggregate and count recipients.
    /// </summary>
    public enum RecipientAggregationLevel
    {
        /// <summary>None</summary>
        None = 0,
        /// <summary>Group by email address</summary>
        EmailAddress = 1,
        /// <summary>Group by Domain</summary>
        Domain = 2
    }
}
