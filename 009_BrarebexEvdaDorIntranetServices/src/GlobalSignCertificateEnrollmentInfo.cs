using JetBrains.Annotations;

using Brarebex.Cryptography;
using Brarebex.Net;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Specifies the options for an end-user certificate with GlobalSign enrollment request.
	/// </summary>
	[System.Serializable]
	public sealed class GlobalSignCertificateEnrollmentInfo : CertificateEnrollmentInfo
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="GlobalSignCertificateEnrollmentInfo"/> class.
		/// </summary>
		/// <param name="mailAddress">The mail address.</param>
		/// <param name="displayName">The display name.</param>
		/// <param name="organizationalUnit">The organizational unit.</param>
		public GlobalSignCertificateEnrollmentInfo(EmailAddress mailAddress, 
										  string displayName, 
										  string organizationalUnit = null)
			: base(mailAddress)
		{
			// OrganizationalUnit is optional and stays null when omitted.
			DisplayName = displayName;
			OrganizationalUnit = organizationalUnit;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GlobalSignCertificateEnrollmentInfo"/> class.
		/// </summary>
		/// <param name="userAttributes">The auto enrollment profile.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="userAttributes"/> is <c>null</c>.</exception>
		public GlobalSignCertificateEnrollmentInfo([NotNull] EvdaDor.Security.KeyManagement.IUserAttributes userAttributes)
			: base(userAttributes)
		{
			// Null check runs after base(userAttributes) has already been called.
			if (userAttributes == null)
			{
				throw new System.ArgumentNullException(nameof(userAttributes));
			}

			DisplayName = userAttributes.Displayname;
			OrganizationalUnit = userAttributes.OrganizationalUnitName;
		}

		/// <summary>
		/// Only the display name and OU are taken from the user attributes for GlobalSign.
		/// </summary>
		public string DisplayName { get; private set; }

		public string OrganizationalUnit { get; private set; }

		public override string ProviderKey => "globalSign";
	}
}
