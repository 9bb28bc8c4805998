using System;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// The servers that support the XCLIENT command, keyed by host.
	/// </summary>
	[ConfigurationCollection(typeof(XClientSettingConfigurationElement))]
	public sealed class XClientSettingConfigurationElementCollection : ConfigurationElementCollection
	{
		protected override ConfigurationElement CreateNewElement()
		{
			return new XClientSettingConfigurationElement();
		}

		protected override object GetElementKey([NotNull] ConfigurationElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			return ((XClientSettingConfigurationElement)element).Host;
		}
	}
}
