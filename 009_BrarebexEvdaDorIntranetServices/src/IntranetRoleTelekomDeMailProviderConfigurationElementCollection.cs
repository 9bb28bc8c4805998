/*
 * Makes the provider elements of a configuration section, each added under a "provider" tag, into
 * a collection keyed by the element's Id string; GetElementKey supplies that key and refuses a
 * null element with ArgumentNullException.
 */
using System;
using System.Configuration;

using JetBrains.Annotations;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// The Telekom De-Mail accounts of the installation, keyed by id.
    /// </summary>
    [ConfigurationCollection(typeof(IntranetRoleTelekomDeMailProviderConfigurationElement), AddItemName = "provider")]
    [UsedImplicitly]
    public sealed class IntranetRoleTelekomDeMailProviderConfigurationElementCollection : ConfigurationElementCollection<IntranetRoleTelekomDeMailProviderConfigurationElement, string>
    {
        /// <inheritdoc />
        protected override object GetElementKey([NotNull] IntranetRoleTelekomDeMailProviderConfigurationElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            // The Id string is the key, so its equality decides which elements the collection
            // treats as the same one.
            return element.Id;
        }
    }
}
