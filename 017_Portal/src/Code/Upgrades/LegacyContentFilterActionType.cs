namespace Portal.Code.Upgrades
{
    /// <summary>
    /// The action attribute of a content filter entry as earlier versions wrote it, read by name. Every
    /// member but <see cref="LockOnWebPortal"/> has the value of the same member of
    /// Brarebex.EvdaDor.MailValidation.SmtpContentFilterActionType.
    /// </summary>
    internal enum LegacyContentFilterActionType
    {
        None = 0,

        Allow = 1,

        Remove = 2,

        Reject = 3,

        UploadToWebPortal = 4,

        /// <summary>
        /// The attachment was locked on the Web Portal until an administrator released it.
        /// </summary>
        LockOnWebPortal = 5,
    }
}
