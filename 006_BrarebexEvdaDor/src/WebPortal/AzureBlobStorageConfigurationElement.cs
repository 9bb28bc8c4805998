using System.ComponentModel;
using System.Configuration;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.WebPortal
{
    /// <summary>
    /// Stores large files in an Azure blob storage account.
    /// </summary>
    public sealed class AzureBlobStorageConfigurationElement : LargeFileStorageConfigurationElement
    {
        /// <summary>
        /// Gets or sets the name of the storage account.
        /// </summary>
        [ConfigurationProperty("accountName", IsRequired = true)]
        public string AccountName
        {
            get { return (string)this["accountName"]; }
            set { this["accountName"] = value; }
        }

        /// <summary>
        /// Gets or sets the access key of the storage account.
        /// </summary>
        [ConfigurationProperty("accountKey")]
        [TypeConverter(typeof(DpapiProtectedStringConverter))]
        public string AccountKey
        {
            get { return (string)this["accountKey"]; }
            set { this["accountKey"] = value; }
        }
    }
}
