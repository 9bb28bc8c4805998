using System;
using System.Configuration;

using JetBrains.Annotations;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.AntiSpam
{
    /// <summary>
    /// The administrative addresses of the owned domains, keyed by domain; domain names are
    /// compared without regard to case.
    /// </summary>
    [ConfigurationCollection(typeof(DomainAdministrativeAddressConfigurationElement), AddItemName = "domainAdministrativeAddress")]
    public sealed class DomainAdministrativeAddressConfigurationElementCollection : ConfigurationElementCollection<DomainAdministrativeAddressConfigurationElement, string>
    {
        /// <inheritdoc />
        protected override object GetElementKey([NotNull] DomainAdministrativeAddressConfigurationElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            return element.Domain?.ToUpperInvariant();
        }

        /// <inheritdoc />
        public override bool TryGet(string key, out DomainAdministrativeAddressConfigurationElement result)
        {
            return base.TryGet(key?.ToUpperInvariant(), out result);
        }
    }
}
