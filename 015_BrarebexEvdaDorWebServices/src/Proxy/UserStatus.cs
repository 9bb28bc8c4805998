namespace Brarebex.EvdaDor.WebServices.Proxy
{
	/// <summary>
	/// The status of local users that a <see cref="LocalUserFilter"/> selects.
	/// </summary>
	public enum UserStatus
	{
		/// <summary>
		/// Users of any status.
		/// </summary>
		All,

		/// <summary>
		/// Users whose mails are processed.
		/// </summary>
		Enabled,

		/// <summary>
		/// Users that were disabled.
		/// </summary>
		Disabled
	}
}
