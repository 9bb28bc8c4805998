using System;
using System.Collections.Generic;

namespace Brarebex.EvdaDor.Replication
{
	/// <summary>
	/// Processes received artifacts of one type and returns the ids of those it has processed.
	/// </summary>
	public delegate IEnumerable<Guid> ReplicationDataHandler<T>(ReplicationData<T> data)
		where T : ReplicationArtifact;
}
