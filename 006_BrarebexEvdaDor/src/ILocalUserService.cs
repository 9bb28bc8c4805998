using Brarebex.Net;

namespace Brarebex.EvdaDor
{
	/// <summary>
	/// Looks up the local users.
	/// </summary>
	public interface ILocalUserService
	{
		/// <summary>
		/// Gets the settings of the local user with the given address.
		/// </summary>
		IUserSettings GetSettingsForLocalAddress(EmailAddress address);
	}
}
