/*
 * Keys each configured XCLIENT server element by its Host value, for the generic configuration
 * collection it derives from.
 */
using System;
using System.Configuration;

using JetBrains.Annotations;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// The servers that support the XCLIENT command, keyed by host.
	/// </summary>
	[ConfigurationCollection(typeof(XClientSettingConfigurationElement))]
	public sealed class XClientSettingConfigurationElementCollection : ConfigurationElementCollection<XClientSettingConfigurationElement, string>
	{
		/// <summary>
		/// Host is also the element's key attribute, so entries naming the same host get the same
		/// key.
		/// </summary>
		protected override object GetElementKey([NotNull] XClientSettingConfigurationElement element)
		{
			// A null element is rejected with ArgumentNullException instead of failing when Host
			// is read.
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			return element.Host;
		}
	}
}
