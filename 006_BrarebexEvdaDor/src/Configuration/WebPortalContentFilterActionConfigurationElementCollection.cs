using System;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// The actions for files uploaded to the Web Portal, keyed by name.
	/// </summary>
	[ConfigurationCollection(typeof(WebPortalContentFilterActionConfigurationElement), AddItemName = "webPortalAction")]
	public sealed class WebPortalContentFilterActionConfigurationElementCollection : Brarebex.Configuration.ConfigurationElementCollection<WebPortalContentFilterActionConfigurationElement, string>
	{
		/// <inheritdoc />
		protected override object GetElementKey([NotNull] WebPortalContentFilterActionConfigurationElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			return element.Name;
		}
	}
}
