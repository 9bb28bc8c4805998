using System;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// The media types of a content filter condition, keyed by their value.
	/// </summary>
	[ConfigurationCollection(typeof(ContentTypeConfigurationElement), AddItemName = "contentType")]
	public sealed class ContentTypeConfigurationElementCollection : Brarebex.Configuration.ConfigurationElementCollection<ContentTypeConfigurationElement, string>
	{
		/// <inheritdoc />
		protected override object GetElementKey([NotNull] ContentTypeConfigurationElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			return element.Value;
		}
	}
}
