/*
 * Watches a SQL Server database on a timer, tracking whether it can be reached and, on Express or
 * Core editions, how full it is against a 10 GB cap. Initialize stores the table to probe and
 * registers GetDatabaseConnectionState to run every five seconds. Each run opens a connection,
 * sometimes counts rows and sometimes measures size, then hands success or failure to
 * UpdateStatus. UpdateStatus reports connection issues only on a change and raises
 * ConnectionRestored on a move to healthy, which refreshes the cached edition used by the size
 * check. Fill-grade results go to the issue service, and the first crossing of a threshold also
 * triggers the derived class's notification.
 */
using System;
using System.Threading.Tasks;

using InfiniTec;
using JetBrains.Annotations;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Security;

namespace Brarebex.EvdaDor.Data
{
	[UsedImplicitly]
	public abstract class DatabaseMonitor : IDatabaseMonitor
	{
		/// <summary>
		/// The cap in bytes is 10 × 1024³ = 10,737,418,240, and the fill grade is the data size
		/// divided by it.
		/// </summary>
		private const long SqlExpressDatabaseLimit = 10L * 1024 * 1024 * 1024;
		/// <summary>
		/// Both thresholds are compared with a strict greater-than, so a grade of exactly 0.9 still
		/// falls in the information band.
		/// </summary>
		private const double FillGradeWarningThreshold = 0.9;
		private const double FillGradeInfoThreshold = 0.7;

		private readonly IDatabaseService _Database;
		private readonly IIssueService _IssueService;
		private readonly IDatabaseConfiguration _DatabaseConfiguration;

		/// <summary>
		/// Counts timer ticks. At five seconds per tick, even ticks (every 10 s) run the row count,
		/// and ticks 1, 61, 121… (the first tick, then every 300 s) run the fill check.
		/// </summary>
		private int _Counter;
		private string _TableNameToQuery;
		/// <summary>
		/// Holds its default value until ConnectionRestored first fires and UpdateSqlServerEdition
		/// reads the real edition.
		/// </summary>
		private SqlServerEdition _Edition;

		private bool _FillGradeInfoEmitted;
		/// <summary>
		/// Set once a warning or information notification has gone out, so later ticks in either
		/// band only trace verbosely. It is cleared when the grade drops to 0.7 or below.
		/// </summary>
		private bool _FillGradeWarningEmitted;

		private static readonly InfiniTec.Diagnostics.Trace Trace = new InfiniTec.Diagnostics.Trace("Brarebex.EvdaDor.Data.DatabaseMonitor");

		protected abstract Task SendDatabaseFillGradeNotification(DatabaseFillGradeModel model);

		public event EventHandler ConnectionRestored;

		protected DatabaseMonitor(
			[NotNull] IDatabaseService database,
			[NotNull] IIssueService issueService,
			[NotNull] IDatabaseConfiguration databaseConfiguration,
			[NotNull] IDiagnosticsService diagnosticsService)
		{
			if (diagnosticsService == null)
				throw new ArgumentNullException(nameof(diagnosticsService));

			_Database = database ?? throw new ArgumentNullException(nameof(database));
			_IssueService = issueService ?? throw new ArgumentNullException(nameof(issueService));
			_DatabaseConfiguration = databaseConfiguration ?? throw new ArgumentNullException(nameof(databaseConfiguration));

			diagnosticsService.RegisterTraceCategory("Database monitoring", Trace);
			// IsConnectionOk starts as null, so the first successful check counts as a restore and
			// loads the edition here.
			ConnectionRestored += UpdateSqlServerEdition;
		}

		private void UpdateSqlServerEdition(object sender, EventArgs e)
		{
			using (var connection = _Database.CreateConnection(null))
			{
				_Edition = DatabaseInfoHelper.GetSqlServerEdition(connection);
			}
		}

		/// <summary>
		/// Must be called to start monitoring. A null or empty table name throws before anything is
		/// registered.
		/// </summary>
		public void Initialize(string tableNameToQuery)
		{
			if (tableNameToQuery.IsNullOrEmpty())
				throw new ArgumentNullException(nameof(tableNameToQuery));

			_TableNameToQuery = tableNameToQuery;

			InfiniTec.Threading.Dispatcher.RegisterRecurringCallback(TimeSpan.FromSeconds(5), GetDatabaseConnectionState);
		}

		/// <summary>
		/// Null until the first check or broken-connection report has run UpdateStatus.
		/// </summary>
		public virtual bool? IsConnectionOk { get; private set; }

		/// <summary>
		/// Forces the state to false. The next successful tick then flips it back and raises
		/// ConnectionRestored.
		/// </summary>
		public virtual void ReportBrokenConnection(Exception ex)
		{
			if (ex == null)
				throw new ArgumentNullException(nameof(ex));

			using (Trace.StartOperation("Reporting broken database connection"))
			{
				Trace.ExceptionAsVerbose(ex, "The database connection has been reported as broken. Error: {0}", ex.Message);
			}

			UpdateStatus(false);
		}

		private bool GetDatabaseConnectionState()
		{
			bool result;
			try
			{
				_Counter++;

				using (var connection = _Database.CreateConnection(null))
				{
					if (_Counter % 2 == 0)
					{
						var command = new System.Data.SqlClient.SqlCommand(
							"SELECT COUNT (*) " +
							"FROM " + _TableNameToQuery,
							connection);
						command.ExecuteNonQuery();
					}

					if (_Counter % 60 == 1)
					{
						if (_Edition == SqlServerEdition.Express ||
							_Edition == SqlServerEdition.Core)
						{
							CheckDatabaseFillGrade(connection);
						}
					}
				}

				result = true;
			}
			catch (Exception ex)
			{
				using (Trace.StartOperation("Database connection test"))
				{
					Trace.ExceptionAsVerbose(ex, "Database connection test failed. Error: {0}", ex.Message);
				}

				result = false;
			}

			// Exceptions thrown by the connection, the query or the fill check all end up as a
			// false status here.
			UpdateStatus(result);
			return true;
		}

		private void CheckDatabaseFillGrade(System.Data.IDbConnection connection)
		{
			var databaseInfo = new DatabaseInfo();
			DatabaseInfoHelper.GetDatabaseSize(connection, databaseInfo);

			// For example, 9.5 GB of data gives 9.5 / 10 = 0.95, which is in the warning band. 8
			// GB gives 0.8, which is in the information band.
			var fillGrade = (double)databaseInfo.DataSize / SqlExpressDatabaseLimit;
			var fillGradeMessage = $"Database is {fillGrade:P2} filled (used space: {databaseInfo.DataSize / 1024d / 1024 / 1024:0.00} GB).";

			Action traceAction;
			if (fillGrade > FillGradeWarningThreshold)
			{
				traceAction = () => Trace.Warning(34874, fillGradeMessage);
			}
			else if (fillGrade > FillGradeInfoThreshold)
			{
				traceAction = () => Trace.Information(34874, fillGradeMessage);
			}
			else
			{
				traceAction = null;

				// Clearing the flags here lets a later rise above 0.7 send a fresh notification.
				_FillGradeInfoEmitted = false;
				_FillGradeWarningEmitted = false;
			}

			// Both the warning band and the information band report Unhealthy. Only the low band
			// reports Healthy.
			var issueStatus = IssueStatus.Unhealthy;
			if (traceAction != null)
			{
				// One flag covers both bands, so moving from information to warning after a
				// notification sends no second one.
				EmitWarningOrInformation(traceAction,
										 () => Trace.Verbose(fillGradeMessage),
										 connection.Database,
										 fillGrade,
										 databaseInfo.DataSize,
										 ref _FillGradeWarningEmitted);
			}
			else
			{
				issueStatus = IssueStatus.Healthy;

				Trace.Verbose(fillGradeMessage);
			}

			_IssueService.ReportIssue(new DatabaseFillGradeIssue(fillGrade, databaseInfo.DataSize), issueStatus);
		}

		private void EmitWarningOrInformation(Action traceWarningOrInformation,
											  Action traceVerbose,
											  string databaseName,
											  double fillGrade,
											  long dataSize,
											  ref bool warningOrInformationEmitted)
		{
			if (warningOrInformationEmitted)
			{
				traceVerbose();
			}
			else
			{
				traceWarningOrInformation();
				SendDatabaseFillGradeNotification(databaseName, fillGrade, dataSize);
				warningOrInformationEmitted = true;
			}
		}

		/// <summary>
		/// Runs fire-and-forget from the timer path. Failures of the derived class's send are
		/// caught and traced as errors.
		/// </summary>
		private async void SendDatabaseFillGradeNotification(string databaseName, double fillGrade, long usedSpace)
		{
			var model = new DatabaseFillGradeModel(ServiceManagement.CurrentRole, databaseName, fillGrade, usedSpace, FillGradeInfoThreshold, FillGradeWarningThreshold);

			try
			{
				await SendDatabaseFillGradeNotification(model);
			}
			catch (Exception ex)
			{
				Trace.ExceptionAsError(23489, ex, "Sending an administrative notification for database fill grade failed.");
			}
		}

		private void UpdateStatus(bool newStatus)
		{
			try
			{
				// An issue is reported only for the first status or a change. A run of true, true,
				// false reports twice.
				if (IsConnectionOk == null ||
					(IsConnectionOk == true && newStatus == false) ||
					(IsConnectionOk == false && newStatus == true))
				{
					_IssueService.ReportIssue(new DatabaseConnectionIssue(newStatus, _DatabaseConfiguration.DatabaseName, _DatabaseConfiguration.ServerName),
											  newStatus ? IssueStatus.Healthy : IssueStatus.Unhealthy);
				}

				// True when the previous state was null or false and the new one is true.
				var isRestored = (IsConnectionOk != true && newStatus == true);
				IsConnectionOk = newStatus;

				if (isRestored)
				{
					ConnectionRestored.Raise(this);
				}
			}
			catch
			{
			}
		}

		private class DatabaseFillGradeIssue : IIssue
		{
			private readonly double _FillGrade;
			private readonly long _UsedSpace;

			/// <summary>
			/// Mirrors the trace bands: above 0.9 gives Error, above 0.7 gives Warning, otherwise
			/// None.
			/// </summary>
			public Severity Severity
			{
				get
				{
					if (_FillGrade > FillGradeWarningThreshold)
						return Severity.Error;

					if (_FillGrade > FillGradeInfoThreshold)
						return Severity.Warning;

					return Severity.None;
				}
			}

			public string Id => "DatabaseFillGrade";

			public string ClaimResource => "http://brarebex.de/mailgateway/identity/resources/configuration";

			public DatabaseFillGradeIssue(double fillGrade, long usedSpace)
			{
				_FillGrade = fillGrade;
				_UsedSpace = usedSpace;
			}

			public void Format(FormatAction formatAction)
			{
				// Used space goes through long division, so 9.5 GB of data is passed as 9.
				formatAction(Brarebex.EvdaDor.Properties.Resources.DatabaseFillGradeIssue_Format,
					_FillGrade,
					_UsedSpace / 1024 / 1024 / 1024);
			}
		}
	}
}
