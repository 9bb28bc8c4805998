/*
 * Holds the E-Post domain mappings read from configuration. The base collection does the storage,
 * and this class keys each mapping by its internal domain alone. Two mappings for the same
 * internal domain therefore share one key.
 */
using System;
using System.Collections.Generic;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// The E-Post domain mappings, keyed by internal domain.
	/// </summary>
	[ConfigurationCollection(typeof(EPostDomainMappingConfigurationElement), AddItemName = "domainMapping")]
	public sealed class EPostDomainMappingConfigurationElementCollection : Brarebex.Configuration.ConfigurationElementCollection<EPostDomainMappingConfigurationElement, string>
	{
		public EPostDomainMappingConfigurationElementCollection()
		{
		}

		public EPostDomainMappingConfigurationElementCollection([NotNull] IEnumerable<EPostDomainMappingConfigurationElement> items)
			: base(items)
		{
		}

		/// <inheritdoc />
		protected override object GetElementKey([NotNull] EPostDomainMappingConfigurationElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			// The internal domain is the whole key, so the external side plays no part in whether
			// two entries are the same.
			return element.InternalDomain;
		}
	}
}
