using System;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Configuration;

namespace Brarebex.EvdaDor.IntranetServices.Legacy
{
    /// <summary>
    /// Implements a wrapper around a collection of synchronization schedules.
    /// </summary>
    [UsedImplicitly]
    public sealed class SynchronizationScheduleCollection : DynamicConfigurationElementCollection<UserSynchronizationConfigurationElement, string>
    {
        /// <summary>
        /// When overridden in a derived class, gets the key for a configuration element.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Object"/> that acts as the key for the specified <see cref="T:System.Configuration.ConfigurationElement"/>.
        /// </returns>
        /// <param name="element">The <see cref="T:System.Configuration.ConfigurationElement"/> to return the key for.</param>
        protected override object GetElementKey([NotNull]UserSynchronizationConfigurationElement element)
        {
            // Elements are keyed by Id, so two entries with the same Id collide in the collection.
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            return element.Id;
        }
    }
}
