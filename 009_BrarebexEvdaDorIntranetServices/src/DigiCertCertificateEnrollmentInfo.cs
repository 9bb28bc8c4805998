using JetBrains.Annotations;

using Brarebex.Cryptography;
using Brarebex.Net;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Specifies the options for an end-user certificate with DigiCert enrollment request.
	/// </summary>
	[System.Serializable]
	public sealed class DigiCertCertificateEnrollmentInfo : CertificateEnrollmentInfo
	{
		/// <summary>
		/// Name parts for the DigiCert request; null values are passed through unchecked.
		/// </summary>
		public string DisplayName { get; }

		public string GivenName { get; }

		public string Surname { get; }

		/// <summary>
		/// Identifies which certificate authority this request targets.
		/// </summary>
		public override string ProviderKey => "digiCert";

		/// <summary>
		/// Initializes a new instance of the <see cref="DigiCertCertificateEnrollmentInfo"/> class.
		/// </summary>
		/// <param name="mailAddress">The mail address.</param>
		/// <param name="displayName">The display name.</param>
		/// <param name="givenName">The given name.</param>
		/// <param name="surname">The surname.</param>
		public DigiCertCertificateEnrollmentInfo(EmailAddress mailAddress, 
												string displayName, 
												string givenName,
												string surname)
			: base(mailAddress)
		{
			DisplayName = displayName;
			GivenName = givenName;
			Surname = surname;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DigiCertCertificateEnrollmentInfo"/> class.
		/// </summary>
		/// <param name="userAttributes">The auto enrollment profile.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="userAttributes"/> is <c>null</c>.</exception>
		public DigiCertCertificateEnrollmentInfo([NotNull] EvdaDor.Security.KeyManagement.IUserAttributes userAttributes)
			: base(userAttributes)
		{
			// The base constructor has already received userAttributes before this null check
			// runs.
			if (userAttributes == null)
			{
				throw new System.ArgumentNullException(nameof(userAttributes));
			}

			DisplayName = userAttributes.Displayname;
			GivenName = userAttributes.Givenname;
			Surname = userAttributes.Surname;
		}
	}
}
