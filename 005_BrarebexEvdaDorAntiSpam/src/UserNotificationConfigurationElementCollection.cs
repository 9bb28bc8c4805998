/*
 * Holds the notification status elements of a configuration section; each is added under a
 * "notification" tag and indexed by its Id.
 */
using System;
using System.Configuration;

using JetBrains.Annotations;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.AntiSpam
{
    /// <summary>
    /// The statuses of the notifications, keyed by notification id.
    /// </summary>
    [ConfigurationCollection(typeof(UserNotificationConfigurationElement), AddItemName = "notification")]
    public sealed class UserNotificationConfigurationElementCollection : ConfigurationElementCollection<UserNotificationConfigurationElement, string>
    {
        /// <inheritdoc />
        protected override object GetElementKey([NotNull] UserNotificationConfigurationElement element)
        {
            // A null element throws here instead of yielding a null key.
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            return element.Id;
        }
    }
}
