/*
 * WCF service contract for troubleshooting tasks: clearing the blocked IP table, fixing
 * permissions, reading and writing logging settings, and configuring and checking machine keys.
 * Claims are set on each operation here, not on the interface. Each operation requires the manage
 * claim on one resource: blocked IP addresses, logging or configuration. Known types for
 * serialization come from KnownTypesManager.GetKnownTypes through ServiceKnownType.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.WebServices;
using Brarebex.EvdaDor.WebServices.Application;
using Brarebex.ServiceModel.Server;

namespace Brarebex.EvdaDor.IntranetServices
{
    [ServiceContract]
    [ServiceKnownType("GetKnownTypes", typeof(KnownTypesManager))]
    public interface ITroubleshootingController
    {
        /// <summary>
        /// The result is a list of scoped entries typed with ExceptionDescription, not a single
        /// value.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        [RequiredClaim("http://brarebex.de/mailgateway/identity/claims/manage", "http://brarebex.de/mailgateway/identity/resources/blockedipaddresses")]
        IList<ScopedResponseEntry<ExceptionDescription>> ClearBlockedIPTable();

        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        [RequiredClaim("http://brarebex.de/mailgateway/identity/claims/manage", "http://brarebex.de/mailgateway/identity/resources/configuration")]
        void FixPermissions(string role, FixPermissionSettings settings);

        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        [RequiredClaim("http://brarebex.de/mailgateway/identity/claims/manage", "http://brarebex.de/mailgateway/identity/resources/logging")]
        ScopedResponse<LoggingSettings> GetLoggingSettings();

        /// <summary>
        /// Writes settings for the one role named by roleId and returns one scoped entry, while
        /// GetLoggingSettings returns a whole ScopedResponse.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        [RequiredClaim("http://brarebex.de/mailgateway/identity/claims/manage", "http://brarebex.de/mailgateway/identity/resources/logging")]
        ScopedResponseEntry<ExceptionDescription> SetLoggingSettings(string roleId, LoggingSettings loggingSettings);

        /// <summary>
        /// Targets one web role and takes an Authentication credential, while GetMachineKeyStatus
        /// returns a sequence of statuses.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        [RequiredClaim("http://brarebex.de/mailgateway/identity/claims/manage", "http://brarebex.de/mailgateway/identity/resources/configuration")]
        void ConfigureMachineKey(string webRoleId, Authentication credential);

        [OperationContract]
        [FaultContract(typeof(WebServiceInvocationFault))]
        [RequiredClaim("http://brarebex.de/mailgateway/identity/claims/manage", "http://brarebex.de/mailgateway/identity/resources/configuration")]
        IEnumerable<MachineKeyStatus> GetMachineKeyStatus();
    }
}
