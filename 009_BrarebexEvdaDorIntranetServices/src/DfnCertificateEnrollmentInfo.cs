using JetBrains.Annotations;

using Brarebex.Cryptography;
using Brarebex.Net;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Specifies the options for an end-user certificate with Deutsche Forschungsnetz enrollment request.
	/// </summary>
	[System.Serializable]
	public sealed class DfnCertificateEnrollmentInfo : CertificateEnrollmentInfo
	{
		/// <summary>
		/// The subject attributes passed to the DFN enrollment request. Any of them may be null,
		/// because neither constructor validates them.
		/// </summary>
		public string DisplayName { get; }

		public string OrganizationalUnit { get; }

		public string Organization { get; }

		public string Locality { get; }

		public string StateOrProvince { get; }

		/// <summary>
		/// Gets the data providers identification key
		/// </summary>
		public override string ProviderKey => "dfn";

		/// <summary>
		/// Initializes a new instance of the <see cref="DfnCertificateEnrollmentInfo"/> class.
		/// </summary>
		/// <param name="mailAddress">The mail address.</param>
		/// <param name="displayName">The display name.</param>
		/// <param name="organizationalUnit">The organizational unit.</param>
		/// <param name="organization">The organization.</param>
		/// <param name="locality">The locality.</param>
		/// <param name="stateOrProvince">The state or province.</param>
		public DfnCertificateEnrollmentInfo(EmailAddress mailAddress,
									   string displayName,
									   string organizationalUnit,
									   string organization,
									   string locality,
									   string stateOrProvince)
			: base(mailAddress)
		{
			// Only userAttributes is checked for null here; the strings are taken as given, and
			// base validates the mail address.
			DisplayName = displayName;
			OrganizationalUnit = organizationalUnit;
			Organization = organization;
			Locality = locality;
			StateOrProvince = stateOrProvince;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DfnCertificateEnrollmentInfo"/> class.
		/// </summary>
		/// <param name="userAttributes">The auto enrollment profile.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="userAttributes"/> is <c>null</c>.</exception>
		public DfnCertificateEnrollmentInfo([NotNull] EvdaDor.Security.KeyManagement.IUserAttributes userAttributes)
			: base(userAttributes)
		{
			// base(userAttributes) runs before this check, so the base class receives null before
			// the exception is thrown here.
			if (userAttributes == null)
			{
				throw new System.ArgumentNullException(nameof(userAttributes));
			}

			DisplayName = userAttributes.Displayname;
			OrganizationalUnit = userAttributes.OrganizationalUnitName;
			Organization = userAttributes.OrganizationName;
			Locality = userAttributes.Locality;
			StateOrProvince = userAttributes.StateOrProvince;
		}
	}
}
