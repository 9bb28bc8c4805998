/*
 * Holds the user synchronization entries of the configuration, keyed by each entry's Guid Id, and
 * lets callers look one up by that Id. The static constructor registers the text file, Active
 * Directory and generic LDAP element types under their element names, so all three kinds can sit
 * in one collection.
 */
using System;
using System.Configuration;
using System.Linq;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.IntranetServices
{
    [ConfigurationCollection(typeof(UserSynchronizationConfigurationElement))]
    [UsedImplicitly]
    public sealed class AddressSynchronizationConfigurationElementCollection : Configuration.DynamicConfigurationElementCollection<UserSynchronizationConfigurationElement, Guid>
    {
        /// <summary>
        /// Runs once, before the type is first used, so the three registrations are in place before
        /// any collection is read.
        /// </summary>
        static AddressSynchronizationConfigurationElementCollection()
        {
            RegisterType<TextFileSynchronizationConfigurationElement>(TextFileSynchronizationConfigurationElement.ElementName);
            RegisterType<ActiveDirectorySynchronizationConfigurationElement>(ActiveDirectorySynchronizationConfigurationElement.ElementName);
            RegisterType<GenericLdapSynchronizationConfigurationElement>(GenericLdapSynchronizationConfigurationElement.ElementName);
        }

        protected override object GetElementKey([NotNull] UserSynchronizationConfigurationElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            return element.Id;
        }

        /// <summary>
        /// Scans the elements in order and takes the first with a matching Id; with no match,
        /// result is null and the method returns false.
        /// </summary>
        public override bool TryGet(Guid key, out UserSynchronizationConfigurationElement result)
        {
            result = this.Where(item => item.Id == key)
                     .FirstOrDefault();

            return result != null;
        }
    }
}
