using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// The base-data-type for storages
    /// </summary>
    [Serializable]
    [KnownType(typeof(AzureBlobStorageLocation))]
    [KnownType(typeof(NetworkShareStorageLocation))]
    [KnownType(typeof(LocalDirectoryStorageLocation))]
    public abstract class StorageLocation
    {
    }
}
