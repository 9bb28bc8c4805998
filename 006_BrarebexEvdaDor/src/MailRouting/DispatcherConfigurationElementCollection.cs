using System;
using System.Collections.Generic;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// The dispatchers of a send connector in their order; each kind is written as its own element,
	/// e.g. &lt;smarthostDispatcher host="..." /&gt; or &lt;dnsSmtpDispatcher /&gt;.
	/// </summary>
	[ConfigurationCollection(typeof(SmtpDispatcherConfigurationElement))]
	public sealed class DispatcherConfigurationElementCollection : ConnectorConfigurationElementCollection<SmtpDispatcherConfigurationElement>, IEnumerable<SmtpDispatcherConfigurationElement>
	{
		public DispatcherConfigurationElementCollection()
		{
		}

		public DispatcherConfigurationElementCollection([NotNull] IEnumerable<SmtpDispatcherConfigurationElement> items)
		{
			if (items == null)
			{
				throw new ArgumentNullException(nameof(items));
			}

			foreach (SmtpDispatcherConfigurationElement item in items)
			{
				BaseAdd(item);
			}
		}

		protected override object GetElementKey([NotNull] ConfigurationElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			return ((SmtpDispatcherConfigurationElement)element).Key;
		}

		/// <summary>
		/// Returns the dispatchers in their order.
		/// </summary>
		public new IEnumerator<SmtpDispatcherConfigurationElement> GetEnumerator()
		{
			System.Collections.IEnumerator enumerator = base.GetEnumerator();
			while (enumerator.MoveNext())
			{
				yield return (SmtpDispatcherConfigurationElement)enumerator.Current;
			}
		}

		IEnumerator<SmtpDispatcherConfigurationElement> IEnumerable<SmtpDispatcherConfigurationElement>.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
