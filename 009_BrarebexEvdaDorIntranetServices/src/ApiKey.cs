using System;
using System.Collections.Generic;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Represents an API key.
	/// </summary>
	[Serializable]
	public class ApiKey
	{
		/// <summary>
		/// Gets or sets the display name of the API.
		/// </summary>
		/// <value>The display name of the entry.</value>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the unique identifier of the entry.
		/// </summary>
		/// <value>The unique id.</value>
		public string Key { get; set; }

		/// <summary>
		/// Gets or sets the permissions of the API Key
		/// </summary>
		public IEnumerable<Permission> Permissions { get; set; }
	}
}
