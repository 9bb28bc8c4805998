/*
 * Enrollment info for the SwissSign provider, holding a display name, organization and country
 * besides the mail address.
 */
using System;

using JetBrains.Annotations;

using Brarebex.Net;
using Brarebex.EvdaDor.Security.KeyManagement;

namespace Brarebex.EvdaDor.IntranetServices
{
    [Serializable]
    public sealed class SwissSignCertificateEnrollmentInfo : CertificateEnrollmentInfo
    {
        public string DisplayName { get; private set; }
        public string Organization { get; set; }
        public string Country { get; set; }

        public override string ProviderKey => "swissSign";

        public SwissSignCertificateEnrollmentInfo(EmailAddress mailAddress, string displayName, string country, string organization) : base(mailAddress)
        {
            DisplayName = displayName;
            Organization = organization;
            Country = country;
        }

        public SwissSignCertificateEnrollmentInfo([NotNull] IUserAttributes userAttributes) : base(userAttributes)
        {
            if (userAttributes == null)
            {
                throw new ArgumentNullException(nameof(userAttributes));
            }

            // Given name and surname are used when both are non-empty, so "Ana" and "Lee" give
            // "Ana Lee"; if either is null or empty, Displayname is used.
            DisplayName = string.IsNullOrEmpty(userAttributes.Givenname) || string.IsNullOrEmpty(userAttributes.Surname)
                              ? userAttributes.Displayname
                              : (userAttributes.Givenname + " " + userAttributes.Surname);

            Organization = userAttributes.OrganizationName;
            // This path never sets a country, and only the other constructor takes one.
            Country = null;
        }
    }
}
