using System;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// The actions taken on attachments of mails passing the gateway, keyed by name.
	/// </summary>
	[ConfigurationCollection(typeof(SmtpContentFilterActionConfigurationElement), AddItemName = "smtpAction")]
	public sealed class SmtpContentFilterActionConfigurationElementCollection : Brarebex.Configuration.ConfigurationElementCollection<SmtpContentFilterActionConfigurationElement, string>
	{
		/// <inheritdoc />
		protected override object GetElementKey([NotNull] SmtpContentFilterActionConfigurationElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			return element.Name;
		}
	}
}
