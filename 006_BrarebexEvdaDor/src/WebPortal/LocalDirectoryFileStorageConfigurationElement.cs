using System.Configuration;

namespace Brarebex.EvdaDor.WebPortal
{
    /// <summary>
    /// Stores large files in a directory of the web role's server.
    /// </summary>
    public sealed class LocalDirectoryFileStorageConfigurationElement : LargeFileStorageConfigurationElement
    {
        /// <summary>
        /// Gets or sets the path of the directory.
        /// </summary>
        [ConfigurationProperty("path", IsRequired = true)]
        public string Path
        {
            get { return (string)this["path"]; }
            set { this["path"] = value; }
        }
    }
}
