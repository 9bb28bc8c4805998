using System.Collections.Generic;

using Brarebex.EvdaDor.Replication;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Defines the settings for the administrative addresses used in EvdaDor.
	/// </summary>
	public class AdministrativeAddresses
	{
		/// <summary>
		/// Gets or sets additional global settings applied to all users.
		/// </summary>
		public AdministrativeAddressConfiguration GlobalSettings { get; set; }

		/// <summary>
		/// Gets or sets additional settings applied based on a domain.
		/// </summary>
		public IDictionary<string, AdministrativeAddressConfiguration> PerDomainConfiguration { get; set; }
	}
}
