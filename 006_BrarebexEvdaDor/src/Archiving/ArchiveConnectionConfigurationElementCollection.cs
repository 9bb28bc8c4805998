using System;
using System.Configuration;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Configuration;

namespace Brarebex.EvdaDor.Archiving
{
	/// <summary>
	/// The connections to archives, keyed by name. Each kind of connection is written as an
	/// element of its own name.
	/// </summary>
	[ConfigurationCollection(typeof(ArchiveConnectionConfigurationElement))]
	[UsedImplicitly]
	public sealed class ArchiveConnectionConfigurationElementCollection : DynamicConfigurationElementCollection<ArchiveConnectionConfigurationElement, string>
	{
		/// <summary>
		/// The names registered here are the element names written to the file.
		/// </summary>
		static ArchiveConnectionConfigurationElementCollection()
		{
			RegisterType<FileSystemArchiveConfigurationElement>("fileSystem");
			RegisterType<MailboxArchiveConnectionConfigurationElement>("mailbox");
			RegisterType<D3ArchiveConnectionConfigurationElement>("d3");
		}

		/// <inheritdoc />
		protected override object GetElementKey([NotNull] ArchiveConnectionConfigurationElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			return element.Name;
		}
	}
}
