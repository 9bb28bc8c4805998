/*
 * Converts large file storage settings between configuration elements and storage location
 * objects, with one method for each direction. Each method rejects null, tries "as" casts to the
 * local directory, network share and Azure blob types, and builds the matching counterpart by
 * copying fields one to one. Any other subtype ends in an ArgumentException that names its runtime
 * type. Because the two methods mirror each other, a supported value converted one way and then
 * back gives a new object with the same copied fields.
 */
using System;

using JetBrains.Annotations;

using Brarebex.EvdaDor.WebPortal;
using Brarebex.EvdaDor.WebServices;

namespace Brarebex.EvdaDor.IntranetServices
{
    public static class StorageLocationExtension
    {
        /// <summary>
        /// Turns a configuration element into the matching StorageLocation, copying its fields
        /// without changing them.
        /// </summary>
        public static StorageLocation ToConfiguration([NotNull] this LargeFileStorageConfigurationElement configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            // All three casts run up front. Each cast is null unless the element is, or derives
            // from, that type.
            var networkShareFileStorageConfigurationElement = configuration as NetworkShareFileStorageConfigurationElement;
            var localDirectoryFileStorageConfigurationElement = configuration as LocalDirectoryFileStorageConfigurationElement;
            var azureBlobStorageConfigurationElement = configuration as AzureBlobStorageConfigurationElement;

            // The checks run in the order local directory, network share, Azure blob, and the
            // first match is returned.
            if (localDirectoryFileStorageConfigurationElement != null)
            {
                return new LocalDirectoryStorageLocation { Path = localDirectoryFileStorageConfigurationElement.Path };
            }

            if (networkShareFileStorageConfigurationElement != null)
            {
                // The credentials, including the password, are copied exactly as the element
                // returns them.
                return new NetworkShareStorageLocation
                       {
                           UncPath = networkShareFileStorageConfigurationElement.UncPath,
                           Username = networkShareFileStorageConfigurationElement.Username,
                           Password = networkShareFileStorageConfigurationElement.Password
                       };
            }

            if (azureBlobStorageConfigurationElement != null)
            {
                return new AzureBlobStorageLocation { AccountKey = azureBlobStorageConfigurationElement.AccountKey, AccountName = azureBlobStorageConfigurationElement.AccountName };
            }

            // This is reached for any element type outside the three above.
            throw new ArgumentException($"The storage location {configuration.GetType()} is not supported.", nameof(configuration));
        }

        /// <summary>
        /// This is the reverse mapping: it builds a new configuration element from a
        /// StorageLocation.
        /// </summary>
        public static LargeFileStorageConfigurationElement ToConfigurationElement([NotNull] this StorageLocation configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            var networkShareStorageLocation = configuration as NetworkShareStorageLocation;
            var localDirectoryStorageLocation = configuration as LocalDirectoryStorageLocation;
            var azureBlobStorageLocation = configuration as AzureBlobStorageLocation;

            // The same order applies here. For example, a local location with Path "D:\store"
            // becomes an element with that same Path.
            if (localDirectoryStorageLocation != null)
            {
                return new LocalDirectoryFileStorageConfigurationElement { Path = localDirectoryStorageLocation.Path };
            }

            if (networkShareStorageLocation != null)
            {
                return new NetworkShareFileStorageConfigurationElement
                       {
                           UncPath = networkShareStorageLocation.UncPath,
                           Username = networkShareStorageLocation.Username,
                           Password = networkShareStorageLocation.Password
                       };
            }

            if (azureBlobStorageLocation != null)
            {
                return new AzureBlobStorageConfigurationElement { AccountKey = azureBlobStorageLocation.AccountKey, AccountName = azureBlobStorageLocation.AccountName };
            }

            // Any other StorageLocation subtype is rejected, and the message names its runtime
            // type.
            throw new ArgumentException($"The storage location {configuration.GetType()} is not supported.", nameof(configuration));
        }
    }
}
