/*
 * Runs replication on the gateway side, using the DataReplication.Artefact table as a queue.
 * Outgoing artefacts become table-valued records that are inserted with the current server time.
 * The Intranet role pulls them in priority and row-version order and deletes them by ID once it
 * confirms receipt. Incoming batches are distributed by one caller at a time, and each call waits
 * at most 45 seconds. A distribution that takes longer is kept and handed back on the next call. A
 * recurring check and the database monitor's reconnect event both report queue health to the issue
 * service.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using InfiniTec.Collection.Generic;
using InfiniTec.Diagnostics;
using InfiniTec.Threading;

using JetBrains.Annotations;

using Microsoft.SqlServer.Server;

using Brarebex.EvdaDor.Configuration;
using Brarebex.EvdaDor.Configuration.CommonServices;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Data.Linq;
using Brarebex.EvdaDor.Diagnostics;

namespace Brarebex.EvdaDor.Replication
{
    /// <summary>
    /// Provides all replication related functionality for the gateway role.
    /// </summary>
    [UsedImplicitly]
    public class ServerReplicationService : ReplicationService, IServerReplicationService
    {
        /// <summary>
        /// The columns match the DataReplication.Artefact table type in order: Data at index 0 and
        /// Priority at index 1. The INSERT reads them by those names, and GETDATE() fills Created.
        /// </summary>
        private static readonly SqlMetaData[] ArtifactSchema = {new SqlMetaData("Data", SqlDbType.VarBinary, SqlMetaData.Max), new SqlMetaData("Priority", SqlDbType.Int)};

        private readonly Lazy<IDatabaseService> _Database;
        private readonly IDatabaseMonitor _DatabaseMonitor;
        private readonly IIssueService _IssueService;

        /// <summary>
        /// Stays null until the first resynchronization request. After that it measures the time
        /// since the last request.
        /// </summary>
        private Stopwatch _LastResynchronizationRequested;
        /// <summary>
        /// A distribution that outran the 45-second wait, kept so a later call can return its
        /// result.
        /// </summary>
        private Task<IEnumerable<Guid>> _PendingArtifactDistributionTask;
        /// <summary>
        /// Set to 1 while ProcessArtifacts runs and 0 otherwise. It is swapped with Interlocked so
        /// that only one caller gets in.
        /// </summary>
        private int _AlreadyProcessingArtifacts;

        public ServerReplicationService(
            Lazy<IDatabaseService> database,
            IDatabaseMonitor databaseMonitor,
            IDiagnosticsService diagnosticsService,
            [NotNull] IIssueService issueService)
            : base(diagnosticsService, database)
        {
            _Database = database;
            _DatabaseMonitor = databaseMonitor;
            _IssueService = issueService ?? throw new ArgumentNullException(nameof(issueService));

            // After an outage ends, the queue health is checked again at once rather than at the
            // next recurring run.
            _DatabaseMonitor.ConnectionRestored += DatabaseMonitorOnConnectionRestored;

            // The health check also runs on a recurring 5-minute interval. The last argument is a
            // second, 30-second time span.
            Dispatcher.RegisterRecurringCallback(TimeSpan.FromMinutes(5),
                                                 UpdateReplicationIssue,
                                                 TimeSpan.FromSeconds(30));
        }

        private void DatabaseMonitorOnConnectionRestored(object sender, EventArgs eventArgs)
        {
            UpdateReplicationIssue();
        }

        /// <summary>
        /// Always returns true, even after an exception, which is reported as a ValidationFailed
        /// issue.
        /// </summary>
        private bool UpdateReplicationIssue()
        {
            try
            {
                // A failed connection is reported here, but the method goes on to the count query
                // below.
                if (_DatabaseMonitor.IsConnectionOk == false)
                {
                    _IssueService.ReportIssue(new ServerReplicationIssue(ServerReplicationIssueType.DatabaseNotAccessible), IssueStatus.ValidationFailed);
                }

                using (Trace.StartOperation("Checking replication status"))
                using (var context = _Database.Value.CreateDbContext<ReplicationDBContext>())
                {
                    // The count covers the whole table. At 50,000 rows the issue is Active, and at
                    // 50,001 it is ValidationFailed.
                    if (context.Artefacts.Count() > 50000)
                    {
                        _IssueService.ReportIssue(new ServerReplicationIssue(false), IssueStatus.ValidationFailed);
                    }
                    else
                    {
                        _IssueService.ReportIssue(new ServerReplicationIssue(true), IssueStatus.Active);
                    }
                }
            }
            catch (Exception ex)
            {
                _IssueService.ReportIssue(new ServerReplicationIssue(ServerReplicationIssueType.Exception, ex), IssueStatus.ValidationFailed);
            }

            return true;
        }

        /// <inheritdoc />
        protected override ServiceRoleConnectionConfigurationElement GetBridgeheadGatewayRole()
        {
            return null;
        }

        protected override IEnumerable<RoleConnectionConfigurationElement> GetAllAssociatedPartners()
        {
            return Enumerable.Empty<RoleConnectionConfigurationElement>();
        }

        protected override async Task ReplicateToDatabaseAsync(IEnumerable<SqlDataRecord> records, CancellationToken cancellationToken)
        {
            // The parameter is built by a factory, and the records are materialized first, so the
            // same rows can be enumerated again if the command is run once more. The statement is
            // passed 5 and Serializable isolation.
            records = records.MaterializeIfRequired();

            using (var context = CreateDatabaseReplicationContext())
            {
                await context.Database.ExecuteSqlWithRetryAsync("INSERT INTO [DataReplication].[Artefact] ([Data], [Priority], [Created]) SELECT Data, Priority, GETDATE() FROM @Updates",
                    new Func<SqlParameter>[]
                    {
                        () => new SqlParameter
                        {
                            ParameterName = "@Updates",
                            Value = records,
                            SqlDbType = SqlDbType.Structured,
                            Direction = ParameterDirection.Input,
                            TypeName = "DataReplication.Artefact"
                        }
                    },
                    cancellationToken, 5, IsolationLevel.Serializable);
            }
        }

        /// <inheritdoc />
        protected override DbContext CreateDatabaseReplicationContext()
        {
            return _Database.Value.CreateDbContext<ReplicationDBContext>();
        }

        /// <inheritdoc />
        protected override IEnumerable<SqlDataRecord> ConvertPendingArtifact(SerializedArtefact artifact, ReplicationPriority priority)
        {
            // One record is made for each artefact, and it is built only when the sequence is
            // enumerated. The priority is stored as its int value.
            var record = new SqlDataRecord(ArtifactSchema);
            record.SetBytes(0, 0, artifact.Artefact, 0, artifact.Artefact.Length);
            record.SetInt32(1, (int)priority);

            yield return record;
        }

        /// <inheritdoc />
        public override void ReSynchronizeHosts(IEnumerable<string> enumerable)
        {
            // The host names are ignored. Any resynchronization is announced as a new partner with
            // the reason RequestedResynchronization.
            NewReplicationPartnerHasBeenAdded(ReplicationReason.RequestedResynchronization);
        }

        /// <inheritdoc />
        public override byte[] GetReplicationToken(string name)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public override void UpdateReplicationToken(string userManagementReplicationTokenName, byte[] replicationToken)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public override void RequestResynchronization()
        {
            // Requests are throttled to one per 10 minutes. A request at 0:00 replicates, and one
            // at 9:59 or exactly 10:00 returns. One after 10:00 replicates again. The stopwatch
            // restarts only after Replicate returns, so if Replicate throws, the next call tries
            // again.
            if (_LastResynchronizationRequested != null && _LastResynchronizationRequested.Elapsed <= TimeSpan.FromMinutes(10))
            {
                return;
            }

            Replicate(new ResynchronizeServerArtifact());
            _LastResynchronizationRequested = Stopwatch.StartNew();
        }

        /// <inheritdoc />
        public virtual IEnumerable<Guid> ProcessArtifacts(IEnumerable<TransportableArtefact> artifacts)
        {
            // While the database is unreachable, nothing is processed, and the caller gets no IDs
            // back.
            if (_DatabaseMonitor.IsConnectionOk == false)
            {
                return Enumerable.Empty<Guid>();
            }

            // A concurrent caller returns before the try block, so the finally cannot clear the
            // flag that the first caller holds.
            if (Interlocked.Exchange(ref _AlreadyProcessingArtifacts, 1) == 1)
            {
                return Enumerable.Empty<Guid>();
            }

            try
            {
                // If the artifact distribution takes longer than the maximum execution time of a webservice,
                // return an empty result to the client.
                var timeoutDelay = Task.Delay(TimeSpan.FromSeconds(45));

                // If a saved distribution exists, it is waited on, and the artifacts passed to
                // this call are not distributed.
                var artifactDistributionTask = _PendingArtifactDistributionTask ?? Task.Run(() => DistributeArtifacts(artifacts, null));

                // Blocks the calling thread until the distribution finishes or 45 seconds pass.
                Task.WhenAny(timeoutDelay, artifactDistributionTask).GetAwaiter().GetResult();

                // If the timeout has completed, the result is empty even when the distribution
                // finished just after it. The saved task then returns its result on the next call.
                if (timeoutDelay.IsCompleted)
                {
                    // We save the task for next time when the client subsequently asks for it.
                    _PendingArtifactDistributionTask = artifactDistributionTask;
                    return Enumerable.Empty<Guid>();
                }
                // The saved task is cleared before Result is read, so a faulted distribution is
                // not reused. Its exception reaches the catch below, is logged with 1674 and is
                // rethrown.
                _PendingArtifactDistributionTask = null;
                return artifactDistributionTask.Result;
            }
            catch (Exception ex)
            {
                Trace.ExceptionAsWarning(1674, ex, "Unable to process artifacts from the Intranet role. {0}", ex.Message);
                throw;
            }
            finally
            {
                _AlreadyProcessingArtifacts = 0;
            }
        }

        /// <summary>
        /// Rows stay in the table until ConfirmArtifactRetrieval deletes them, so calls made
        /// without a confirmation return the same rows again.
        /// </summary>
        public IEnumerable<TransportableArtefact> GetPendingArtifacts(int numberOfArtifactsToRetrieve)
        {
            try
            {
                using (var context = _Database.Value.CreateDbContext<ReplicationDBContext>())
                {
                    // Rows are sorted by Priority value and then by RowVersion, so older rows come
                    // first within a priority.
                    var artefactQuery = from artefact in context.Artefacts
                                        orderby artefact.Priority, artefact.RowVersion
                                        select new
                                        {
                                            artefact.RowVersion,
                                            artefact.Data
                                        };

                    // Take runs after AsEnumerable, so the limit is applied while rows are read
                    // rather than in the SQL. Each ID is derived from the row version, and the
                    // stored bytes are decoded as UTF-8 text.
                    return artefactQuery.AsEnumerable().Take(numberOfArtifactsToRetrieve).Select(a => new TransportableArtefact
                    {
                        Id = GetArtifactId(a.RowVersion),
                        Data = Encoding.UTF8.GetString(a.Data)
                    }).MaterializeIfRequired();
                }
            }
            catch (Exception ex)
            {
                Trace.ExceptionAsWarning(1675, ex, "Unable to retrieve artifacts for the Intranet Role. {0}", ex.Message);
                throw;
            }
        }

        public void ConfirmArtifactRetrieval(IEnumerable<Guid> artifactIds)
        {
            try
            {
                using (var context = _Database.Value.CreateDbContext<ReplicationDBContext>())
                {
                    // The IDs are turned back into row versions and the matching rows are deleted.
                    context.DeleteByColumn((DatabaseArtefact a) => a.RowVersion, artifactIds.Select(GetRowVersionFromId));
                }
            }
            catch (Exception ex)
            {
                // The error is logged but not rethrown, so the caller sees success and the rows
                // stay to be fetched again.
                Trace.ExceptionAsWarning(1676, ex, "Unable to confirm artifacts replication from the Intranet Role. {0}", ex.Message);
            }
        }

        public void NewReplicationPartnerHasBeenAdded(ReplicationReason reason)
        {
            // Returns at once, and the announcement runs on a background task. Failures there are
            // logged with 4050 and do not reach the caller.
            Task.Factory.StartNew(() =>
            {
                using (Trace.StartOperation("Announcing new replication partner"))
                {
                    try
                    {
                        var args = new ReplicationPartnerAddedEventArgs(
                            ReplicateInternal,
                            (artifacts, receipients) => Replicate(artifacts),
                            reason);

                        Trace.Verbose("Advertising new replication partner.");

                        OnReplicationPartnerAdded(args);

                        Trace.Verbose("Advertising completed.");
                    }
                    catch (Exception ex)
                    {
                        Trace.ExceptionAsError(4050,
                            ex,
                            "A connection was created between a UserManagementRole and this Gateway Role. However, an error occurred during the initial replication phase. Please remove and recreate the connection to this Gateway Role on the Intranet Role. If this problem persists, call the Contoso support for assistance.\r\n\r\nError: {0}",
                            ex.Message);
                    }
                }
            });
        }
    }
}
