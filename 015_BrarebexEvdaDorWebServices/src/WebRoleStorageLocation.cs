namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Assigns a storage location to a web role.
    /// </summary>
    public class WebRoleStorageLocation
    {
        /// <summary>
        /// Gets or sets the id of the web role.
        /// </summary>
        public string RoleId { get; set; }

        /// <summary>
        /// Gets or sets the storage location of the web role.
        /// </summary>
        public StorageLocation StorageLocation { get; set; }
    }
}
