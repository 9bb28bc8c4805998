using System;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Represents a location on a network share
    /// </summary>
    [Serializable]
    public class NetworkShareStorageLocation : StorageLocation
    {
        #region General (related to this class)

        /// <summary>
        /// Gets or sets the unc path to the storage location
        /// </summary>
        public string UncPath { get; set; }

        /// <summary>
        /// Gets or sets the username for accessing the network share
        /// </summary> 
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the password for accessing the network share
        /// </summary>
        public string Password { get; set; }

        #endregion
    }
}
