using System.Configuration;
using System.Linq;

using Brarebex.EvdaDor.WebPortal;

namespace Brarebex.EvdaDor.Portal
{
    /// <summary>
    /// Holds the one storage location element (localDirectory, networkShare or azureBlobStorage).
    /// </summary>
    public sealed class StorageLocationConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public LargeFileStorageConfigurationElementCollection Locations => (LargeFileStorageConfigurationElementCollection)base[""];

        /// <summary>
        /// The configured location, or null; setting it replaces the one before.
        /// </summary>
        public LargeFileStorageConfigurationElement Storage
        {
            get => Locations.Cast<LargeFileStorageConfigurationElement>().FirstOrDefault();
            set
            {
                Locations.Clear();
                if (value != null)
                {
                    Locations.Add(value);
                }
            }
        }
    }
}
