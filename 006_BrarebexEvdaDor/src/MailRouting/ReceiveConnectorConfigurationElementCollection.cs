/*
 * Keys the receive connectors by name for the connector base collection.
 */
using System;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// The receive connectors, keyed by name.
	/// </summary>
	[ConfigurationCollection(typeof(ReceiveConnectorConfigurationElement))]
	public sealed class ReceiveConnectorConfigurationElementCollection : ConnectorConfigurationElementCollection<ReceiveConnectorConfigurationElement>
	{
		protected override object GetElementKey([NotNull] ConfigurationElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			// The cast throws InvalidCastException if an element of any other type reaches this
			// method.
			return ((ReceiveConnectorConfigurationElement)element).Name;
		}
	}
}
