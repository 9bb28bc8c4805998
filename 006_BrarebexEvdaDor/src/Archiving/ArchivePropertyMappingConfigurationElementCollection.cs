using System;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Archiving
{
	/// <summary>
	/// The property mappings of an archive profile, keyed by the property on the gateway role.
	/// </summary>
	[ConfigurationCollection(typeof(ArchivePropertyMappingConfigurationElement), AddItemName = "map")]
	public sealed class ArchivePropertyMappingConfigurationElementCollection : Brarebex.Configuration.ConfigurationElementCollection<ArchivePropertyMappingConfigurationElement, string>
	{
		/// <inheritdoc />
		protected override object GetElementKey([NotNull] ArchivePropertyMappingConfigurationElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			return element.GatewayRoleProperty;
		}
	}
}
