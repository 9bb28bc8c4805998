using System.Collections.Generic;

namespace Brarebex.EvdaDor
{
	/// <summary>
	/// The settings of a local user.
	/// </summary>
	public interface IUserSettings
	{
		/// <summary>
		/// Gets the ids of the groups the user is a member of.
		/// </summary>
		IEnumerable<string> Groups { get; }
	}
}
