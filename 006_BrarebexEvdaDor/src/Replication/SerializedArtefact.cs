using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using JetBrains.Annotations;

using Newtonsoft.Json;

namespace Brarebex.EvdaDor.Replication
{
	/// <summary>
	/// A replication artifact in its serialized form, waiting to be written to the replication
	/// database, with the keys of the hosts it is meant for.
	/// </summary>
	public sealed class SerializedArtefact
	{
		/// <summary>
		/// Serializes the artifact as a <see cref="ReplicationArtifact"/>, so the JSON carries the
		/// name of its runtime type, and keeps the UTF-8 bytes of the text.
		/// </summary>
		public SerializedArtefact([NotNull] ReplicationArtifact artifact, [NotNull] IEnumerable<string> hostKeys, [NotNull] JsonSerializer serializer)
		{
			if (artifact == null)
				throw new ArgumentNullException(nameof(artifact));
			if (serializer == null)
				throw new ArgumentNullException(nameof(serializer));

			HostKeys = hostKeys?.ToArray() ?? throw new ArgumentNullException(nameof(hostKeys));

			using (var writer = new StringWriter())
			{
				serializer.Serialize(writer, artifact, typeof(ReplicationArtifact));
				Artefact = Encoding.UTF8.GetBytes(writer.ToString());
			}
		}

		/// <summary>
		/// Gets the UTF-8 encoded JSON text of the artifact.
		/// </summary>
		public byte[] Artefact { get; }

		/// <summary>
		/// Gets the keys of the hosts the artifact is sent to.
		/// </summary>
		public IReadOnlyList<string> HostKeys { get; }
	}
}
