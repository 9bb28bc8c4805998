using System;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Represents the location of a local directory
    /// </summary>
    [Serializable]
    public class LocalDirectoryStorageLocation : StorageLocation
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the path to the directory
        /// </summary>
        public string Path { get; set; }

        #endregion
    }
}
