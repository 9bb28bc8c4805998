using System;
using System.Configuration;

using JetBrains.Annotations;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.ProxySystem
{
	/// <summary>
	/// The header removal rules, keyed by header name; each header name appears once.
	/// </summary>
	[ConfigurationCollection(typeof(HeaderRemovalRuleConfigurationElement))]
	public sealed class HeaderRemovalRuleConfigurationElementCollection : ConfigurationElementCollection<HeaderRemovalRuleConfigurationElement, string>
	{
		protected override object GetElementKey([NotNull] HeaderRemovalRuleConfigurationElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			return element.HeaderName;
		}
	}
}
