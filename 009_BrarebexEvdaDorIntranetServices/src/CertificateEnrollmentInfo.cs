/*
 * Describes a request to enroll a certificate or key for one mail address, and each subclass names
 * its provider through ProviderKey. The KnownType list lets data contract serialization handle the
 * seven subclasses when they travel as this base type.
 */
using System;
using System.Runtime.Serialization;

using JetBrains.Annotations;

using Brarebex.Net;
using Brarebex.EvdaDor.Security.KeyManagement;

namespace Brarebex.EvdaDor.IntranetServices
{
    [Serializable]
    [KnownType(typeof(SwissSignCertificateEnrollmentInfo))]
    [KnownType(typeof(PgpKeyEnrollmentInfo))]
    [KnownType(typeof(GlobalSignCertificateEnrollmentInfo))]
    [KnownType(typeof(WindowsCACertificateEnrollmentInfo))]
    [KnownType(typeof(DTrustCertificateEnrollmentInfo))]
    [KnownType(typeof(DfnCertificateEnrollmentInfo))]
    [KnownType(typeof(DigiCertCertificateEnrollmentInfo))]
    public abstract class CertificateEnrollmentInfo
    {
        public EmailAddress MailAddress { get; private set; }
        public abstract string ProviderKey { get; }

        /// <summary>
        /// Takes the address as given, with no check.
        /// </summary>
        protected CertificateEnrollmentInfo(EmailAddress mailAddress)
        {
            MailAddress = mailAddress;
        }

        /// <summary>
        /// Rejects a null attribute set and any user whose primary mail address is empty, so
        /// derived constructors built on this one run only for users that have an address.
        /// </summary>
        protected CertificateEnrollmentInfo([NotNull] IUserAttributes userAttributes)
        {
            if (userAttributes == null)
            {
                throw new ArgumentNullException(nameof(userAttributes));
            }

            MailAddress = userAttributes.PrimaryMailAddress;

            if (MailAddress.IsNullOrEmpty())
            {
                throw new ArgumentException("The primary mail address is not specified.", nameof(userAttributes));
            }
        }
    }
}
