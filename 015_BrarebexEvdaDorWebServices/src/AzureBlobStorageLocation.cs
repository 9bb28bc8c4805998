using System;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Represents a storage location on an azure blob storage
    /// </summary>
    [Serializable]
    public class AzureBlobStorageLocation : StorageLocation
    {
        /// <summary>
        /// Gets or sets the storage account name
        /// </summary>
        public string AccountName { get; set; }

        /// <summary>
        /// Gets or sets the storage account key
        /// </summary>
        public string AccountKey { get; set; }
    }
}
