using System;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Archiving
{
	/// <summary>
	/// The archive profiles of a connection, keyed by name.
	/// </summary>
	/// <typeparam name="TProfile">The kind of profile of the connection.</typeparam>
	[ConfigurationCollection(typeof(SimpleArchiveProfileConfigurationElement), AddItemName = "profile")]
	public sealed class ArchiveProfileConfigurationElementCollection<TProfile> : Brarebex.Configuration.ConfigurationElementCollection<TProfile, string>
		where TProfile : SimpleArchiveProfileConfigurationElement, new()
	{
		/// <inheritdoc />
		protected override object GetElementKey([NotNull] TProfile element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			return element.Name;
		}
	}
}
