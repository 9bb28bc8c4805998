/*
 * Keys the send connectors by name for the shared connector collection base.
 */
using System;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// The send connectors, keyed by name.
	/// </summary>
	[ConfigurationCollection(typeof(SendConnectorConfigurationElement))]
	public sealed class SendConnectorConfigurationElementCollection : ConnectorConfigurationElementCollection<SendConnectorConfigurationElement>
	{
		protected override object GetElementKey([NotNull] ConfigurationElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			// The cast throws InvalidCastException for any element that is not a send connector.
			return ((SendConnectorConfigurationElement)element).Name;
		}
	}
}
