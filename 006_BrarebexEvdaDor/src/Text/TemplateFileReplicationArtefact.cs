using System;

using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.Text
{
	/// <summary>
	/// A template file written or removed on the management role, sent to the web portals so
	/// their template folder stays the same.
	/// </summary>
	[ReplicationArtefactConfiguration(ReplicationTargetRoles.WebPortal)]
	public class TemplateFileReplicationArtefact : ReplicationArtifact
	{
		/// <summary>
		/// The file name, relative to the template folder.
		/// </summary>
		public string Name { get; }

		public FileReplicationAction Action { get; }

		/// <summary>
		/// The content to write; null for <see cref="FileReplicationAction.Remove"/>.
		/// </summary>
		public byte[] Content { get; }

		public DateTime? LastModifiedUtc { get; }

		public TemplateFileReplicationArtefact(string name, FileReplicationAction action, byte[] content, DateTime? lastModifiedUtc)
		{
			Name = name;
			Action = action;
			Content = content;
			LastModifiedUtc = lastModifiedUtc;
		}
	}
}
