using System;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// The servers allowed to relay mails through the gateway, keyed by id.
	/// </summary>
	[ConfigurationCollection(typeof(AllowedRelayServerConfigurationElement), AddItemName = "relayServer")]
	public sealed class AllowedRelayServerConfigurationElementCollection : Brarebex.Configuration.ConfigurationElementCollection<AllowedRelayServerConfigurationElement, string>
	{
		/// <inheritdoc />
		protected override object GetElementKey([NotNull] AllowedRelayServerConfigurationElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			return element.Id;
		}
	}
}
