/*
 * Runs the base class's replication of pending entries as an ASP.NET background work item, except
 * under Mono, where it runs directly. The caller gets a task that a TaskCompletionSource completes
 * once the queued run finishes, so awaiting it waits for the background run.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Hosting;

using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Replication;

using JetBrains.Annotations;

namespace Portal.Code
{
    public class WebPortalReplicationService : ServerReplicationService
    {
        public WebPortalReplicationService(Lazy<IDatabaseService> database, IDatabaseMonitor databaseMonitor, IDiagnosticsService diagnosticsService, [NotNull] IIssueService issueService)
            : base(database, databaseMonitor, diagnosticsService, issueService)
        {
        }

        protected override Task<bool> ReplicatePendingEntriesToDatabaseAsync(CancellationToken cancellationToken = new CancellationToken())
        {
            // Mono's background queue needs an application host its fastcgi server never makes (it throws
            // InvalidOperationException), so there the run goes straight on and the artefacts reach the database.
            if (Type.GetType("Mono.Runtime") != null)
            {
                return base.ReplicatePendingEntriesToDatabaseAsync(cancellationToken);
            }

            var completionSource = new TaskCompletionSource<bool>();

            // The token the host passes in (c) is signalled when ASP.NET begins shutting down the
            // application.
            HostingEnvironment.QueueBackgroundWorkItem(async (c) =>
            {
                try
                {
                    // Linking both tokens means either the caller's cancellation or host shutdown
                    // stops the base run.
                    var linkedCancellationTokenSource = new CancellationTokenSource();
                    cancellationToken.Register(() => linkedCancellationTokenSource.Cancel());
                    c.Register(() => linkedCancellationTokenSource.Cancel());

                    var result = await base.ReplicatePendingEntriesToDatabaseAsync(linkedCancellationTokenSource.Token);
                    completionSource.TrySetResult(result);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation yields a false result rather than a cancelled task, so callers
                    // never see OperationCanceledException from this method.
                    completionSource.TrySetResult(false);
                }
                catch (Exception ex)
                {
                    completionSource.TrySetException(ex);
                }
            });

            return completionSource.Task;
        }
    }
}
