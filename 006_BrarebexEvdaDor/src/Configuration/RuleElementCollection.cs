using System;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// The rules that decide how mails are processed, keyed by id. They are applied in the order
	/// of <see cref="RuleConfigurationElement.Index"/>.
	/// </summary>
	[ConfigurationCollection(typeof(RuleConfigurationElement), AddItemName = "rule")]
	public sealed class RuleElementCollection : Brarebex.Configuration.ConfigurationElementCollection<RuleConfigurationElement, Guid>
	{
		/// <inheritdoc />
		protected override object GetElementKey([NotNull] RuleConfigurationElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			return element.Id;
		}
	}
}
