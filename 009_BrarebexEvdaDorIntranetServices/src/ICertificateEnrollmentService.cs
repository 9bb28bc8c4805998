using System;
using System.Collections.Generic;

using Brarebex.EvdaDor.Security.Cryptography;
using Brarebex.EvdaDor.Security.KeyManagement;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// Service to access EvdaDors local certificate enrollment certificate repository on
    /// the Management Services server.
    /// </summary>
    public interface ICertificateEnrollmentService
    {
        /// <summary>
        /// Gets a list of installed certificate providers.
        /// </summary>
        IEnumerable<CertificateProviderConfigurationElement> CertificateProviders { get; }

        /// <summary>
        /// Enrolls certificate for the specified mail addresses using the provider specified.
        /// </summary>
        /// <param name="enrollmentInfo">The Email addresses for which a new certificate should be generated.</param>
        /// <param name="enrollmentProviderId">The provider to use for enrollment.</param>
        void Enroll(IEnumerable<CertificateEnrollmentInfo> enrollmentInfo, Guid enrollmentProviderId);

        /// <summary>
        /// Revokes a specific certificate.
        /// </summary>
        /// <param name="certificateThumbprints">Thumbprints of the certificates that should be revoked.</param>
        void Revoke(IEnumerable<string> certificateThumbprints);

        /// <summary>
        /// Adds a new entry to list of known certificate providers.
        /// </summary>
        /// <param name="provider">The provider which should be added.</param>
        void AddCertificateProvider(CertificateProviderConfigurationElement provider);

        /// <summary>
        /// Removes an entry from the list of known certificate providers
        /// </summary>
        /// <param name="provider">The provider that should be removed.</param>
        void RemoveCertificateProvider(CertificateProviderConfigurationElement provider);

        /// <summary>
        /// Updates the settings of an existing certificate provider.
        /// </summary>
        /// <param name="providerConfiguration">A certificate provider which should be updates.</param>
        void UpdateCertificateProvider(CertificateProviderConfigurationElement providerConfiguration);

        /// <summary>
        /// Initialize the installation of the certificate enrollment service. Generates all keys needed for the service.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Gets a list of all pending certificate requests.
        /// </summary>
        IEnumerable<PendingRequestInfo> GetPendingRequests();

        /// <summary>
        /// Removes pending requests.
        /// </summary>
        /// <param name="options">The options whic requests to remove.</param>
        void RemovePendingRequests(PendingRequestRemovalOptions options);

        /// <summary>
        /// Removes the pending requests for the given request ids.
        /// </summary>
        /// <param name="requestIds">The ids of the requests that should be removed.</param>
        void RemoveRequests(IEnumerable<Guid> requestIds);

        /// <summary>
        /// Auto enrolls certificates for the specified mail adress.
        /// </summary>
        /// <param name="userAttributes">The <see cref="IUserAttributes"/> from active directory.</param>
        /// <param name="providerId">The provider which should be used for the enrollment.</param>
        void AutoEnroll(IUserAttributes userAttributes, Guid providerId);
    }
}
