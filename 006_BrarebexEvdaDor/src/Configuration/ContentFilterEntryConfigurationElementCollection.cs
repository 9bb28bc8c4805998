using System;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// The entries of a content filter set, keyed by their position in the set.
	/// </summary>
	[ConfigurationCollection(typeof(ContentFilterEntryConfigurationElement), AddItemName = "filter")]
	public sealed class ContentFilterEntryConfigurationElementCollection : Brarebex.Configuration.ConfigurationElementCollection<ContentFilterEntryConfigurationElement, int>
	{
		/// <inheritdoc />
		protected override object GetElementKey([NotNull] ContentFilterEntryConfigurationElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			return element.Index;
		}
	}
}
