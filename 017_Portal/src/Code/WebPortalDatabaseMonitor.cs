using System.Threading.Tasks;

using JetBrains.Annotations;

using InfiniTec.Diagnostics;

using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Diagnostics;

namespace Portal.Code
{
    /// <summary>
    /// Watches the portal's database. The portal sends no mail itself: a rising fill grade is written to its trace, beside
    /// the issue the monitor reports.
    /// </summary>
    [UsedImplicitly]
    internal sealed class WebPortalDatabaseMonitor : DatabaseMonitor
    {
        private static readonly Trace _Trace = new Trace("Portal.DatabaseMonitor");

        public WebPortalDatabaseMonitor([NotNull] IDatabaseService database, [NotNull] IIssueService issueService, [NotNull] IDatabaseConfiguration databaseConfiguration, [NotNull] IDiagnosticsService diagnosticsService)
            : base(database, issueService, databaseConfiguration, diagnosticsService)
        {
        }

        protected override Task SendDatabaseFillGradeNotification(DatabaseFillGradeModel model)
        {
            _Trace.Warning(34875, "The database {0} of the role {1} is {2:P2} filled ({3} bytes used).", model.DatabaseName, model.Role, model.FillGrade, model.UsedSpace);
            return Task.CompletedTask;
        }
    }
}
