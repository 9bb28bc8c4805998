namespace Brarebex.EvdaDor.RazorModels
{
	/// <summary>
	/// The reason a registration token was sent to a portal user.
	/// </summary>
	public enum InvitationType : byte
	{
		/// <summary>
		/// An e-mail invitation to register or log in; the kind of tokens written before the type was stored.
		/// </summary>
		EmailnvitationToRegisterOrLogin,

		/// <summary>
		/// The user registered himself.
		/// </summary>
		UserRegistered,

		/// <summary>
		/// The user was registered automatically.
		/// </summary>
		Auto,

		/// <summary>
		/// An administrator reset the password of the user.
		/// </summary>
		AdministratorGeneratedPasswordReset,

		/// <summary>
		/// The recipient of a download link registers himself from it: the same value as <see cref="UserRegistered"/>.
		/// </summary>
		EvdaDorWeb = UserRegistered
	}
}
