/*
 * Collects SMTP host name elements and supplies the element key that the configuration collection
 * uses to identify each entry.
 */
namespace Brarebex.EvdaDor.IntranetServices
{
    using System;
    using System.Configuration;

    using JetBrains.Annotations;

    using Brarebex.Configuration;

    /// <summary>
    /// Represents a list of smtp host names.
    /// </summary>
    [ConfigurationCollection(typeof(SmtpHostNameConfigurationElement))]
    [UsedImplicitly]
    public sealed class SmtpHostNameConfigurationElementCollection : ConfigurationElementCollection<SmtpHostNameConfigurationElement, string>
    {
        #region Overrides

        /// <inheritdoc />
        protected override object GetElementKey([NotNull] SmtpHostNameConfigurationElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            // The key is RoleName (the "name" attribute), not the host name, so entries are
            // identified by role; a null RoleName yields a null key.
            return element.RoleName;
        }

        #endregion
    }
}
