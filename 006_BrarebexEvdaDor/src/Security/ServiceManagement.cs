using System;
using System.Collections.Generic;
using System.Security.Principal;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// The role of this process and the accounts of the product's services. Smallest form the
	/// database classes need; the full class is written with the diagnostics and replaces this one.
	/// </summary>
	public static class ServiceManagement
	{
		/// <summary>
		/// Gets or sets the role this process runs in; set once at start-up.
		/// </summary>
		public static EvdaDorRoles CurrentRole { get; set; }

		/// <summary>
		/// Gets the accounts the services of the given roles run under.
		/// </summary>
		public static IEnumerable<IdentityReference> GetServiceAccountPrincipals(EvdaDorRoles roles)
		{
			throw new NotImplementedException("The service accounts are read by the full ServiceManagement.");
		}
	}
}
