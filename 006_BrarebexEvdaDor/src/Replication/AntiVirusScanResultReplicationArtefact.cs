/*
 * Carries the outcome of one file scan as an immutable replication artefact: the file id, a
 * verdict that is null until a result exists, whether a sender released the content, and the
 * single failure kind and text kept for the message. The attribute routes it to the data-storage
 * role with primary priority. All values are fixed by the constructor and exposed through get-only
 * properties.
 */
using Brarebex.EvdaDor.WebServices;

namespace Brarebex.EvdaDor.Replication
{
	/// <summary>
	/// Represents an artifact with the result of a file scan.
	/// </summary>
	[ReplicationArtefactConfiguration(ReplicationTargetRoles.DataStorage,
		ReplicationPriority = ReplicationPriority.Primary)]
	public class AntiVirusScanResultReplicationArtefact : ReplicationArtifact
	{
		/// <summary>
		/// Unique id of the requested file.
		/// </summary>
		public string Id { get; }

		/// <summary>
		/// Result of the scan requested. If there is no result yet, this value will be null.
		/// </summary>
		public bool? Result { get; }

		/// <summary>
		/// Indicates that the content was released by a sender.
		/// </summary>
		public bool HasBeenReleased { get; }

		/// <summary>
		/// Shows the type of error if the <see cref="MalwareScanFailure"/> property contains a value.
		/// It is not possible to determine the affected file from the <see cref="MalwareScanFailure"/> property because only one error is stored for a message at the same time.
		/// </summary>
		public MalwareScanFailure MalwareScanFailure { get; }

		/// <summary>
		/// Message of an error occurred.
		/// It is not possible to determine the affected file from the <see cref="FailureMessage"/> property because only one error is stored for a message at the same time.
		/// </summary>
		public string FailureMessage { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="AntiVirusScanResultReplicationArtefact"/> class.
		/// </summary>
		public AntiVirusScanResultReplicationArtefact(string id, bool? result, bool released, MalwareScanFailure malwareScanFailure, string failureMessage)
		{
			Id = id;
			Result = result;
			// The constructor parameter is named released, while the property is HasBeenReleased;
			// both hold the same flag.
			HasBeenReleased = released;
			// Failure kind and failure message are taken independently and never checked against
			// each other, so a caller can pass one without the other.
			MalwareScanFailure = malwareScanFailure;
			FailureMessage = failureMessage;
		}
	}
}
