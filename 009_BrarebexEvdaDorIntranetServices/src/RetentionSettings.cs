namespace Brarebex.EvdaDor.IntranetServices
{

    /// <summary>
    /// Represents retention settings.
    /// </summary>
    [System.Serializable]
    public sealed class RetentionSettings
    {
        /// <summary>
        /// Gets or sets the settings regarding message tracking.
        /// </summary>
        public MessageTrackingConfiguration MessageTracking { get; set; } = new MessageTrackingConfiguration();

        /// <summary>
        /// Gets or sets the settings regarding mails on hold.
        /// </summary>
        public MailsOnHoldConfiguration MailsOnHold { get; set; } = new MailsOnHoldConfiguration();
    }
}
