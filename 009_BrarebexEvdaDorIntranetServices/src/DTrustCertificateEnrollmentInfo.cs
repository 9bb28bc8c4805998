/*
 * Carries the name, location and organization details for a D-Trust end-user certificate
 * enrollment, filled either from explicit arguments plus a mail address or from a user attributes
 * record handed to the base class. Both constructors set the same six values. Given name and
 * surname are getter-only and so fixed once constructed, while the location and organization
 * values have private setters.
 */
using JetBrains.Annotations;

using Brarebex.Cryptography;
using Brarebex.Net;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Specifies the options for an end-user certificate with D-Trust enrollment request.
	/// </summary>
	[System.Serializable]
	public sealed class DTrustCertificateEnrollmentInfo : CertificateEnrollmentInfo
	{
		public DTrustCertificateEnrollmentInfo(EmailAddress mailAddress,
		                                       string givenName,
		                                       string surname,
		                                       string stateOrProvince = null, 
		                                       string city = null, 
		                                       string organization = null, 
		                                       string organizationalUnit = null)
			: base(mailAddress)
		{
			GivenName = givenName;
			Surname = surname;

			StateOrProvince = stateOrProvince;
			City = city;
			Organization = organization;
			OrganizationalUnit = organizationalUnit;
		}

		public DTrustCertificateEnrollmentInfo([NotNull] EvdaDor.Security.KeyManagement.IUserAttributes userAttributes) : base(userAttributes)
		{
			// The base constructor has already received userAttributes before this check runs, so
			// a null argument reaches the base first.
			if (userAttributes == null)
			{
				throw new System.ArgumentNullException(nameof(userAttributes));
			}

			GivenName = userAttributes.Givenname;
			Surname = userAttributes.Surname;

			StateOrProvince = userAttributes.StateOrProvince;
			// The attributes' Locality value feeds the City property.
			City = userAttributes.Locality;
			Organization = userAttributes.OrganizationName;
			OrganizationalUnit = userAttributes.OrganizationalUnitName;
		}
		
		public string GivenName { get; }

		public string Surname { get; }

		public string StateOrProvince { get; private set; }

		public string City { get; private set; }

		public string Organization { get; private set; }

		public string OrganizationalUnit { get; private set; }

		public override string ProviderKey => "dTrust";
	}
}
