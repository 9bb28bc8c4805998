using System;
using System.Configuration;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Configuration;

namespace Brarebex.EvdaDor.WebPortal
{
    /// <summary>
    /// The large file storages of the web roles, keyed by the id of the role. Each kind of storage
    /// is written as an element of its own name.
    /// </summary>
    [ConfigurationCollection(typeof(LargeFileStorageConfigurationElement))]
    [UsedImplicitly]
    public sealed class LargeFileStorageConfigurationElementCollection : DynamicConfigurationElementCollection<LargeFileStorageConfigurationElement, string>
    {
        /// <summary>
        /// The names registered here are the element names written to the file.
        /// </summary>
        static LargeFileStorageConfigurationElementCollection()
        {
            RegisterType<LocalDirectoryFileStorageConfigurationElement>("localDirectory");
            RegisterType<NetworkShareFileStorageConfigurationElement>("networkShare");
            RegisterType<AzureBlobStorageConfigurationElement>("azureBlobStorage");
        }

        /// <inheritdoc />
        protected override object GetElementKey([NotNull] LargeFileStorageConfigurationElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            return element.RoleId;
        }
    }
}
