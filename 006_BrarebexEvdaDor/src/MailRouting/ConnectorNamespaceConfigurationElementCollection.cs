/*
 * Holds the sender and destination domain pattern pairs of a send connector. Storage and lookup
 * come from the generic base collection, and this class only supplies the key. Two entries clash
 * only when both of their patterns are equal.
 */
using System;
using System.Collections.Generic;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// The sender and destination domain patterns a send connector is used for, keyed by both patterns.
	/// </summary>
	[ConfigurationCollection(typeof(ConnectorNamespaceConfigurationElement), AddItemName = "namespace")]
	public sealed class ConnectorNamespaceConfigurationElementCollection : Brarebex.Configuration.ConfigurationElementCollection<ConnectorNamespaceConfigurationElement, string>
	{
		/// <summary>
		/// Parameterless constructor for the configuration system, which fills the collection from
		/// the "namespace" items.
		/// </summary>
		public ConnectorNamespaceConfigurationElementCollection()
		{
		}

		public ConnectorNamespaceConfigurationElementCollection([NotNull] IEnumerable<ConnectorNamespaceConfigurationElement> items)
			: base(items)
		{
		}

		/// <inheritdoc />
		protected override object GetElementKey([NotNull] ConnectorNamespaceConfigurationElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			// The two patterns are joined with a colon. For example, "*.example.org" and "*" give
			// "*.example.org:*". A null pattern joins as empty text.
			return element.SenderDomainPattern + ":" + element.DestinationDomainPattern;
		}
	}
}
