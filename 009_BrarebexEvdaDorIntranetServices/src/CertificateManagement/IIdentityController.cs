/*
 * WCF service contract for managing certificates and public keys: the CA enrollment status, public
 * key connections, certificate enrollment providers and their requests, OpenKeys lookup settings
 * and DigiCert settings. The only RequiredClaim sits on the interface itself: the manage claim on
 * the people-and-identities resource. No operation adds a claim of its own. Each operation
 * declares WebServiceInvocationFault as its fault contract.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Brarebex.EvdaDor.Cryptography;
using Brarebex.EvdaDor.Security.PublicKeyLookup;
using Brarebex.EvdaDor.WebServices;
using Brarebex.EvdaDor.WebServices.CertificateEnrollment;
using Brarebex.ServiceModel.Server;

namespace Brarebex.EvdaDor.IntranetServices.CertificateManagement
{
    /// <summary>
    /// Contractdefinition for settings regarding certificates and public keys
    /// </summary>
    [ServiceContract]
    [RequiredClaim("http://brarebex.de/mailgateway/identity/claims/manage", "http://brarebex.de/mailgateway/identity/resources/peopleandidentities")]
    public interface IIdentityController
    {
        /// <summary>
        /// Gets the status of the CA for Public Key enrollment (if it exists at all)
        /// </summary>
        /// <returns></returns>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        WindowsCA.PublicKeyServicesSummary GetCAEnrollmentInfos();

        /// <summary>
        /// Returns the whole public key connection configuration in one call, because no operation
        /// reads a single connection.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        PublicKeyConnectionConfiguration GetPublicKeyConnections();
        /// <summary>
        /// One operation covers both adding and updating, so the caller always sends the complete
        /// PublicKeyConnection.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void AddOrUpdatePublicKeyConnection(PublicKeyConnection connection);
        /// <summary>
        /// Connections are removed by string ids, whereas certificate requests and enrollment
        /// providers are removed by Guid.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void RemovePublicKeyConnections(IList<string> ids);

        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void RemoveCertificateRequests(IList<Guid> requestIds);
        /// <summary>
        /// Takes a list so that several providers can be added in one call, while
        /// SetCertificateEnrollmentProvider handles one configuration at a time.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void AddCertificateEnrollmentProviders(IList<CertificateEnrollmentProviderConfiguration> providers);
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void RemoveCertificateEnrollmentProviders(IList<Guid> ids);
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void SetCertificateEnrollmentProvider(CertificateEnrollmentProviderConfiguration configuration);

        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        IList<CertificateEnrollmentProviderConfiguration> GetCertificateEnrollmentProviders();

        /// <summary>
        /// Sends a batch of enrollment infos to the single provider that providerId names.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void RequestCertificates(IEnumerable<CertificateEnrollmentInfo> requests, Guid providerId);
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        IList<PendingRequestInfo> GetPendingCertificateRequests();
        /// <summary>
        /// The options are flags: Completed is 1 and Failed is 2, so Completed | Failed gives 3 and
        /// names both kinds, while None is 0.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void RemovePendingCertificateRequests(PendingRequestRemovalOptions options);

        /// <summary>
        /// Switches only the OpenKeys lookup on or off, while the full OpenKeysConfiguration is
        /// read and written by the two operations below.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void SetUseOpenKeysLookup(bool useOpenKeysLookup);
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        OpenKeysConfiguration GetOpenKeysConfiguration();

        /// <summary>
        /// Sets the OpenKeys configuration.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        void SetOpenKeysConfiguration(OpenKeysConfiguration configuration);

        /// <summary>
        /// Unlike the other getters, this one needs an input, the API key.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        DigiCertConfiguration GetDigiCertConfiguration(string apiKey);
    }
}
