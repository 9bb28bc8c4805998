/*
 * License service that also accepts licenses arriving through replication. The constructor
 * subscribes to license artifacts. For each batch only the last artifact is imported, blocking
 * until the import completes, and the ids of every artifact in the batch are returned.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

using JetBrains.Annotations;

using Brarebex.Configuration;
using Brarebex.EvdaDor.Cyren;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Licencing;
using Brarebex.EvdaDor.Licensing;
using Brarebex.EvdaDor.Mime.Detection;
using Brarebex.EvdaDor.Replication;

namespace Portal.Code
{
	internal class WebPortalLicenseService : LicenseService
	{
		public WebPortalLicenseService([NotNull] IReplicationService replicationService, IDiagnosticsService diagnosticsService, IConfigurationManager configurationManager) :
			base(diagnosticsService, configurationManager)
		{
			replicationService.SubscribeTo<LicenceReplicationArtifact>(ProcessLicenseUpdate);
		}

		private IEnumerable<Guid> ProcessLicenseUpdate(ReplicationData<LicenceReplicationArtifact> data)
		{
			// Last() throws if the batch holds no artifacts.
			var last = data.Artefacts.Last().Artifact;

			// The signing time arrives as a tick count and is rebuilt as a UTC DateTime; a missing
			// value passes null.
			var signedOn = last.LicenseSignedOn == null
				? (DateTime?)null
				: new DateTime(last.LicenseSignedOn.Value, DateTimeKind.Utc);
			ImportLicenseCoreAsync(last.Licence, signedOn, last.LicenseSignature).Wait();
			return data.Artefacts.Select(info => info.Id);
		}
	}
}
