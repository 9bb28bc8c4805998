/*
 * Holds the fallback address of each De-Mail mailbox. Each entry is keyed by its mailbox name, so
 * a mailbox can hold only one fallback entry.
 */
using System;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.MailRouting
{
	/// <summary>
	/// The fallback addresses of De-Mail mailboxes, keyed by mailbox name.
	/// </summary>
	[ConfigurationCollection(typeof(FallbackAddressToMailboxMappingConfigurationElement), AddItemName = "mapping")]
	public sealed class FallbackAddressToMailboxMappingConfigurationElementCollection : Brarebex.Configuration.ConfigurationElementCollection<FallbackAddressToMailboxMappingConfigurationElement, string>
	{
		/// <inheritdoc />
		protected override object GetElementKey([NotNull] FallbackAddressToMailboxMappingConfigurationElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			// Only the mailbox name forms the key, so two entries for one mailbox share a key.
			return element.MailboxName;
		}
	}
}
