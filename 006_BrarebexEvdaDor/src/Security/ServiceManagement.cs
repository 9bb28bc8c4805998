namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// The management of the running service.
	/// </summary>
	public static class ServiceManagement
	{
		/// <summary>
		/// Gets or sets the role this process runs as; the program sets it at its start.
		/// </summary>
		public static EvdaDorRoles CurrentRole { get; set; }
	}
}
