/*
 * Enrollment info for the PGP key provider, adding a display name to the mail address.
 */
using System;

using Brarebex.Net;
using Brarebex.EvdaDor.Security.KeyManagement;

namespace Brarebex.EvdaDor.IntranetServices
{
    [Serializable]
    public class PgpKeyEnrollmentInfo : CertificateEnrollmentInfo
    {
        public string DisplayName { get; private set; }

        public override string ProviderKey => "pgpKeyProvider";

        /// <summary>
        /// Rejects a null or empty display name, while the mail address goes to the base
        /// constructor unchecked.
        /// </summary>
        public PgpKeyEnrollmentInfo(EmailAddress mailAddress, string displayName) : base(mailAddress)
        {
            if (string.IsNullOrEmpty(displayName))
            {
                throw new ArgumentNullException(nameof(displayName));
            }

            DisplayName = displayName;
        }

        /// <summary>
        /// The base constructor runs first, so a null attribute set or a missing mail address fails
        /// there before the display name is read.
        /// </summary>
        public PgpKeyEnrollmentInfo(IUserAttributes userAttributes) : base(userAttributes)
        {
            DisplayName = userAttributes.Displayname;

            if (String.IsNullOrEmpty(DisplayName))
            {
                throw new ArgumentException("The display name must be set.", nameof(userAttributes));
            }
        }
    }
}
