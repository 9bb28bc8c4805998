using System;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Archiving
{
	/// <summary>
	/// The address patterns of an archive profile, keyed by pattern.
	/// </summary>
	[ConfigurationCollection(typeof(ArchiveTargetConfigurationElement), AddItemName = "target")]
	public sealed class ArchiveTargetConfigurationElementCollection : Brarebex.Configuration.ConfigurationElementCollection<ArchiveTargetConfigurationElement, string>
	{
		/// <inheritdoc />
		protected override object GetElementKey([NotNull] ArchiveTargetConfigurationElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			return element.Match;
		}
	}
}
