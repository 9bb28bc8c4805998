using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

using Brarebex.EvdaDor.Security;
using Brarebex.EvdaDor.Security.Cryptography;
using Brarebex.EvdaDor.WebServices.ServerCertificateEnrollment;

namespace Brarebex.EvdaDor.Cryptography
{
	/// <summary>
	/// Joins signing and encryption with certificate enrolment and revocation through the
	/// configured providers.
	/// </summary>
	public interface ICryptographyService : ISignatureService, IEncryptionService
	{
		/// <summary>
		/// Requests the certificates defined in the enrollment requests.
		/// </summary>
		/// <param name="requests">The certificate enrollment requests</param>
		Task RequestCertificatesAsync(IEnumerable<CertificateEnrollmentRequest> requests);

		/// <summary>
		/// Revokes certificates as defined by the revocation requests.
		/// </summary>
		/// <param name="revocationRequests">The certificate revocation requests.</param>
		Task RevokeCertificateAsync(IEnumerable<CertificateRevocationRequest> revocationRequests);

		/// <summary>
		/// Updates the enrollment configuration for a certain certificate provider.
		/// </summary>
		void UpdateCertificateProviderConfigurations(IEnumerable<CertificateProviderConfigurationElement> configurations);

		/// <summary>
		/// Has to be called before the service is used.
		/// </summary>
		void Initialize();
	}
}
