using System.Diagnostics;

using Trace = InfiniTec.Diagnostics.Trace;

namespace Brarebex.EvdaDor.Diagnostics
{
	/// <summary>
	/// The central asset to configure diagnosis.
	/// </summary>
	public interface IDiagnosticsService
	{
		Trace Trace { get; }

		/// <summary>
		/// Gets the diagnostics configuration: log file, trace categories and health thresholds.
		/// </summary>
		DiagnosticsConfigurationSection Configuration { get; }

		void Initialize(EventLog defaultLog, string defaultLogFileName, EventLog connectionLog = null);

		void RegisterTraceCategory(string name, Trace trace);
	}
}
