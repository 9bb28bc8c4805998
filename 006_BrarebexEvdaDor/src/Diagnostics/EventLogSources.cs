using System.Collections.Generic;

namespace Brarebex.EvdaDor.Diagnostics
{
	/// <summary>
	/// Provides a central list of event log source names.
	/// </summary>
	public static class EventLogSources
	{
		/// <summary>
		/// Gets the list of event log sources.
		/// </summary>
		public static Dictionary<string, EvdaDorRoles> Sources { get; private set; }

		/// <summary>
		/// Gets the event log service display names.
		/// </summary>
		public static Dictionary<EvdaDorRoles, string> SourceNames { get; private set; }

		static EventLogSources()
		{
			// Several source names map to the same role. SourceNames holds one name per role and
			// must contain every role in RolesToCheck, or the lookup throws.
			Sources = new Dictionary<string, EvdaDorRoles>
			{
				{ "Gateway Role", EvdaDorRoles.Gateway},
				{ "UserManagement Role", EvdaDorRoles.Intranet},
				{ "Intranet Role", EvdaDorRoles.Intranet},
				{ "EvdaDor", EvdaDorRoles.Gateway},
				{ "Certificate Management Service", EvdaDorRoles.Local},
				{ "Privileged Service", EvdaDorRoles.Local},
				{ "Management Service", EvdaDorRoles.Management},
				{ "enQsig Web Portal", EvdaDorRoles.EnqsigWebPortal}
			};
			SourceNames = new Dictionary<EvdaDorRoles, string>
			{
				{ EvdaDorRoles.Gateway, "Gateway Role" },
				{ EvdaDorRoles.Intranet, "Intranet Role" },
				{ EvdaDorRoles.Management, "Management Service" },
				{ EvdaDorRoles.Local, "Privileged Service" },
				{ EvdaDorRoles.EnqsigWebPortal, "enQsig Web Portal" }
			};
		}
	}
}
