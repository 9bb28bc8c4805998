using JetBrains.Annotations;

using Brarebex.Net;
using Brarebex.EvdaDor.Security.KeyManagement;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// Contains all information needed to enroll a certificate with the Windows CA Certificate Enrollment Service
    /// </summary>
    [System.Serializable]
    public sealed class WindowsCACertificateEnrollmentInfo : CertificateEnrollmentInfo
    {
        /// <summary>
        /// Generates a new certficate enrollment info for the Windows CA Certificate Enrollment Service
        /// </summary>
        /// <param name="mailAddress">The mail address, for which the certificate shall be enrolled.</param>
        /// <param name="displayName">The display name of the Certificate.</param>
        /// <param name="city">The city to use in the certificate.</param>
        /// <param name="organization">The organization to use in the certificate.</param>
        /// <param name="department">The department in the organization.</param>
        public WindowsCACertificateEnrollmentInfo(EmailAddress mailAddress, string displayName, string city, string organization, string department) : base(mailAddress)
        {
            // Values are stored as given; null or empty parts are not checked here and reach the
            // certificate subject unchanged.
            DisplayName = displayName;
            City = city;
            Organization = organization;
            Department = department;
        }

        /// <summary>
        /// Generates a new certficate enrollment info for the Windows CA Certificate Enrollment Service
        /// </summary>
        /// <param name="userAttributes">The user attributes from LDAP which should be used for the certificate.</param>
        public WindowsCACertificateEnrollmentInfo([NotNull] IUserAttributes userAttributes) : base(userAttributes)
        {
            // The base constructor has already received userAttributes by this point, so this
            // check guards only the reads below.
            if (userAttributes == null)
            {
                throw new System.ArgumentNullException(nameof(userAttributes));
            }
            // Each certificate field maps from one LDAP attribute, so an attribute missing in the
            // directory leaves that field as the attribute returns it.
            DisplayName = userAttributes.Displayname;
            City = userAttributes.Locality;
            Organization = userAttributes.OrganizationName;
            Department = userAttributes.OrganizationalUnitName;
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public string DisplayName { get; private set; }

        /// <summary>
        /// Gets the city.
        /// </summary>
        /// <value>The city.</value>
        public string City { get; private set; }

        /// <summary>
        /// Gets the organization.
        /// </summary>
        /// <value>The organization.</value>
        public string Organization { get; private set; }

        /// <summary>
        /// Gets the department.
        /// </summary>
        /// <value>The organizational unit name.</value>
        public string Department { get; private set; }

        /// <summary>
        /// Fixed key that identifies this enrollment info's provider; it must match the key the
        /// provider is registered under.
        /// </summary>
        public override string ProviderKey
        {
            get
            {
                return @"windowsCAProvider";
            }
        }
    }
}
