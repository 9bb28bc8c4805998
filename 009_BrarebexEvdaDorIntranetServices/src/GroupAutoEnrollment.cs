namespace Brarebex.EvdaDor.IntranetServices
{
    using System;

    /// <summary>
    /// ProviderId is nullable, so an unset provider stays null rather than Guid.Empty.
    /// </summary>
    [Serializable]
    public class GroupAutoEnrollment
    {
        /// <summary>
        /// Identifier for the DirectoryOrganizationProvider (IDirectoryOrganizationProvider.Id)
        /// </summary>
        public Guid? ProviderId { get; set; }
    }
}
