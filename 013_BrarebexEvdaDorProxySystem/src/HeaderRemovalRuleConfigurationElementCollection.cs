using System;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// The header removal rules, keyed by header name; each header name appears once.
	/// </summary>
	[ConfigurationCollection(typeof(HeaderRemovalRuleConfigurationElement))]
	public sealed class HeaderRemovalRuleConfigurationElementCollection : ConfigurationElementCollection
	{
		protected override ConfigurationElement CreateNewElement()
		{
			return new HeaderRemovalRuleConfigurationElement();
		}

		protected override object GetElementKey([NotNull] ConfigurationElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			return ((HeaderRemovalRuleConfigurationElement)element).HeaderName;
		}
	}
}
