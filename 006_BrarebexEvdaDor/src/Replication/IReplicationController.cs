using System;
using System.Collections.Generic;
using System.ServiceModel;

using Brarebex.ServiceModel.Server;

namespace Brarebex.EvdaDor.Replication
{
	/// <summary>
	/// The web service through which a partner role exchanges replication artifacts with a server role.
	/// </summary>
	[ServiceContract]
	public interface IReplicationController
	{
		/// <summary>
		/// Hands artifacts to the server role; returns the ids of those it has processed.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		List<Guid> ReplicateArtefactsToServer(IList<TransportableArtefact> artifacts);

		/// <summary>
		/// Gets artifacts waiting on the server role for the caller.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IList<TransportableArtefact> ReplicateArtefactsToClient(int numberOfArtifactsToRetrieve);

		/// <summary>
		/// Confirms the artifacts the caller has received from <see cref="ReplicateArtefactsToClient"/>.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void CommitReplicatedArtefacts(IList<Guid> artefacts);

		/// <summary>
		/// Asks the server role to send its artifacts to the caller, for the given reason.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void InitiateReplication(ReplicationReason reason);
	}
}
