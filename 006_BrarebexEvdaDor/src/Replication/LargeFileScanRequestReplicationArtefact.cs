/*
 * Tells the configuration-master role that scans were requested for a set of files, carrying the
 * scan jobs as a get-only sequence.
 */
using System.Collections.Generic;
using InfiniTec.Collection.Generic;

namespace Brarebex.EvdaDor.Replication
{
	/// <summary>
	/// Represents an artifact from the application to the storage holder to report a new file scan has been requested.
	/// </summary>
	[ReplicationArtefactConfiguration(ReplicationTargetRoles.ConfigurationMaster)]
	public sealed class LargeFileScanRequestReplicationArtefact: ReplicationArtifact
	{

		/// <summary>
		/// Iniitializes a new instance of the <see cref="LargeFileScanRequestReplicationArtefact"/> class.
		/// </summary>
		public LargeFileScanRequestReplicationArtefact(IEnumerable<ScanJob> fileIds)
		{
			// The jobs pass through MaterializeOrEmpty before storage; despite the property name,
			// the elements are whole ScanJob values, not bare ids.
			FileIds = fileIds.MaterializeOrEmpty();
		}

		/// <summary>
		/// Scan jobs of the requested files.
		/// </summary>
		public IEnumerable<ScanJob> FileIds { get; }
	}
}
