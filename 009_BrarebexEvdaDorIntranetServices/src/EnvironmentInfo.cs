using System.Collections.Generic;
using System.Linq;

using Brarebex.EvdaDor.Licensing;
using Brarebex.EvdaDor.WebServices;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Represents information about the how EvdaDor is setted up and what can access it
	/// </summary>
	public sealed class EnvironmentInfo
	{
		/// <summary>
		/// Gets or sets the domains that some server from this installation is responsible.
		/// </summary>
		/// <value>The list of domain names.</value>
		public IList<string> OwnedDomains { get; set; }

		/// <summary>
		/// Gets or sets a all connections between roles.
		/// </summary>
		/// <value>A list that contains information which gateway role can connect to which intranet role.</value>
		public IList<RoleConnection> RoleConnections { get; set; }

		/// <summary>
		/// Gets or sets a list that contains information about server configurations.
		/// </summary>
		public IList<ServerDescription> Servers { get; set; }

		/// <summary>
		/// The clear text license of this installation.
		/// </summary>
		public string Licence { get; set; }

		/// <summary>
		/// Gets or sets the status of the license service.
		/// </summary>
		public LicenseServiceStatus LicenseServiceStatus { get; set; }
	}
}
