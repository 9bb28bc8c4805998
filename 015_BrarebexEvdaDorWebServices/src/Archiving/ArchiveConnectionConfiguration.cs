/*
 * Abstract base for archive connection settings that carry an identifier, a display name and a
 * list of archive profiles. The KnownType attributes let a data contract serializer write and read
 * three concrete subclasses through a reference typed as this base class.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Brarebex.EvdaDor.WebServices.Rules;

namespace Brarebex.EvdaDor.WebServices.Archiving
{
	[Serializable]
	[KnownType(typeof(D3ArchiveConnectionConfiguration))]
	[KnownType(typeof(MailboxArchiveConnectionConfiguration))]
	[KnownType(typeof(FileSystemArchiveConfiguration))]
	public abstract class ArchiveConnectionConfiguration
	{
		public string Id { get; set; }

		public string FriendlyName { get; set; }

		public IList<SimpleArchiveProfileConfiguration> Profiles { get; set; }
	}
}
