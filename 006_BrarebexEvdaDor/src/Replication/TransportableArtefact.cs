using System;
using System.Runtime.Serialization;

namespace Brarebex.EvdaDor.Replication
{
	/// <summary>
	/// A replication artifact as it travels between the roles through the
	/// <see cref="IReplicationController"/>: its id and its JSON text.
	/// </summary>
	[DataContract]
	public class TransportableArtefact
	{
		/// <summary>
		/// Gets or sets the id under which the receiver confirms the artifact.
		/// </summary>
		[DataMember]
		public Guid Id { get; set; }

		/// <summary>
		/// Gets or sets the JSON text of the artifact, with the name of its type.
		/// </summary>
		[DataMember]
		public string Data { get; set; }
	}
}
