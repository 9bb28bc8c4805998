using JetBrains.Annotations;

using Brarebex.Net;

namespace Brarebex.EvdaDor.Security.KeyManagement
{
	/// <summary>
	/// The attributes of a user as the directory (Active Directory or the local user store) holds
	/// them; certificate and key enrollment copy them into the requests they send.
	/// </summary>
	public interface IUserAttributes
	{
		/// <summary>
		/// Gets the primary mail address; null or empty when the user has none.
		/// </summary>
		[CanBeNull]
		EmailAddress PrimaryMailAddress { get; }

		/// <summary>
		/// Gets the display name (displayName).
		/// </summary>
		string Displayname { get; }

		/// <summary>
		/// Gets the given name (givenName).
		/// </summary>
		string Givenname { get; }

		/// <summary>
		/// Gets the surname (sn).
		/// </summary>
		string Surname { get; }

		/// <summary>
		/// Gets the city (l).
		/// </summary>
		string Locality { get; }

		/// <summary>
		/// Gets the state or province (st).
		/// </summary>
		string StateOrProvince { get; }

		/// <summary>
		/// Gets the organization (o).
		/// </summary>
		string OrganizationName { get; }

		/// <summary>
		/// Gets the department (ou).
		/// </summary>
		string OrganizationalUnitName { get; }
	}
}
