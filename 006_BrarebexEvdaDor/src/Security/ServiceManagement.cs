using System.Security.Principal;

namespace Brarebex.EvdaDor.Security
{
	/// <summary>
	/// The Windows accounts the services of the product run under.
	/// </summary>
	public static partial class ServiceManagement
	{
		/// <summary>
		/// Gets the local group of the service accounts of the given role, e.g. <c>EvdaDor Management</c>.
		/// </summary>
		public static IdentityReference GetServiceAccountPrincipal(EvdaDorRoles role)
		{
			return new NTAccount("EvdaDor " + role);
		}
	}
}
