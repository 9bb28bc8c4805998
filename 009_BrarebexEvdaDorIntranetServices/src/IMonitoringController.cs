/*
 * Declares the WCF contract for reading reports, statistics, queue states, event log entries,
 * detected issues, held mails, gateway role status and large-file entries, and for acting on
 * queues, held mails, roles and large files. No operation sets IsOneWay, so every call is
 * request-reply. Each operation declares WebServiceInvocationFault as its typed fault, so failures
 * thrown as that fault type reach clients as typed faults. Extra serializable types are supplied
 * through KnownTypesManager.GetKnownTypes. The interface-level RequiredClaim names a manage claim
 * on the monitoring resource, and several operations add their own RequiredClaim naming a read
 * claim on another resource.
 */
using System.Collections.Generic;
using System.ServiceModel;

using Brarebex.EvdaDor.IntranetServices.Reporting;
using Brarebex.EvdaDor.WebServices;
using Brarebex.Net;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Management;
using Brarebex.ServiceModel.Server;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Diese Schnittstelle bietet einen Web Service, mit dem EvdaDor-interne Statistiken, Berichte und Warteschlangen
	/// abgefragt und verwaltet werden können.
	/// </summary>
	[ServiceContract]
	[ServiceKnownType("GetKnownTypes", typeof(KnownTypesManager))]
	[RequiredClaim("http://brarebex.de/mailgateway/identity/claims/manage", "http://brarebex.de/mailgateway/identity/resources/monitoring")]
	public interface IMonitoringController
	{
		#region Reports

		/// <summary>
		/// WCF derives operation and message part names from the method and parameter names by
		/// default, so renaming either changes the wire contract that existing clients use.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IList<UserStatisticEntry> GetUserStatistics(UserStatisticFilter filter);

		/// <summary>
		/// The whole spreadsheet travels as one byte array inside a single reply, so its size is
		/// bounded by the binding's configured maximum message size.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		byte[] GetDeMailItemizedSummaryAsExcelFile(DeMailSummaryReportFilter filter);

		/// <summary>
		/// Takes the same filter type as the Excel variant and returns the CSV content as raw
		/// bytes, so the contract itself fixes no text encoding for the client.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		byte[] GetDeMailItemizedSummaryAsCsvFile(DeMailSummaryReportFilter filter);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IList<string> GetReportableDeMailSenderDomains();

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IList<string> GetReportableDomains();

		/// <summary>
		/// Takes a plain string filter plus offset and rowCount integers instead of a filter
		/// object, unlike the other report queries here.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IList<EmailAddress> GetReportableMailAddresses(string filter, int offset, int rowCount);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		LicenseReport GetLicenseReport();
		#endregion

		#region Queue management
		/// <summary>
		/// Both the filter and the result are wrapped in the Scoped generic types that the queue,
		/// issue and held-mail operations share.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		ScopedResponse<QueueInfo> GetQueueInfos(ScopedRequest<QueueInfoFilter> filter);

		/// <summary>
		/// Returns a list of ExceptionDescription entries, so outcomes can come back in the list
		/// rather than only as a fault, and callers have to inspect the list even when no fault is
		/// raised.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IList<ScopedResponseEntry<ExceptionDescription>> SetQueueStatus(IList<QueueStatus> queueIds);

		/// <summary>
		/// Identifies queues by plain strings, unlike SetQueueStatus, and reports outcomes through
		/// the same list type.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IList<ScopedResponseEntry<ExceptionDescription>> ForceDeliveryOfQueue(IList<string> queueIds);
		#endregion

		#region Eventlog
		/// <summary>
		/// Carries its own RequiredClaim naming the read claim on the eventlog resource, in
		/// addition to the interface-level attribute.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		[RequiredClaim("http://brarebex.de/mailgateway/identity/claims/read", "http://brarebex.de/mailgateway/identity/resources/eventlog")]
		ScopedResponse<EventLogEntry> GetEventLogEntries(ScopedRequest<EventLogFilterRequest> filter);
		#endregion

		#region Problem analyzer
		/// <summary>
		/// Gets a list of problems in the current configuration or about updates.
		/// </summary>
		/// <param name="ietfLanguageTag">The language used for the result.</param>
		/// <returns>List of detected problems</returns>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		[RequiredClaim("http://brarebex.de/mailgateway/identity/claims/read", "http://brarebex.de/mailgateway/identity/resources/issues")]
		ScopedResponse<Issue> GetIssues(ScopedRequest<string> ietfLanguageTag);

		/// <summary>
		/// Performs a problem fixing action on the selected issue.
		/// </summary>
		/// <param name="target">The gateway role that has the issue (for subsystems with more than one instance).</param>
		/// <param name="issueId">Type of the issue.</param>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		[RequiredClaim("http://brarebex.de/mailgateway/identity/claims/read", "http://brarebex.de/mailgateway/identity/resources/issues")]
		ScopedResponseEntry<ExceptionDescription> PerformIssueAction(string target, string issueId);
		#endregion

		#region Mails on hold
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		ScopedResponse<MailOnHold> GetMailsOnHold(ScopedRequest<MailsOnHoldFilter> filter);

		/// <summary>
		/// NotNull is a JetBrains static-analysis hint only, and WCF does not enforce it, so a
		/// client can still send a null id.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		ScopedResponse<FileDetails> DownloadFilesForMailOnHold([NotNull] ScopedId<string> id);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IList<ScopedResponseEntry<ExceptionDescription>> RetryMailsOnHold(IList<ScopedId<string>> ids);

		/// <summary>
		/// notifySender is one flag for the whole batch, so there is no per-mail choice within a
		/// single call.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IList<ScopedResponseEntry<ExceptionDescription>> AbortMailsOnHold(IList<ScopedId<string>> ids, bool notifySender);
		#endregion

		#region Environment
		/// <summary>
		/// Returns a ScopedResponse, while GetEnvironmentInfo below returns its type unwrapped
		/// under the same read claim.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		[RequiredClaim("http://brarebex.de/mailgateway/identity/claims/read", "http://brarebex.de/mailgateway/identity/resources/environment")]
		ScopedResponse<RoleStatus> GetGatewayRoleStatus();

		/// <summary>
		/// Returns void but is still request-reply, so the caller waits for completion and can
		/// receive a WebServiceInvocationFault.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void StartOrStopGatewayRoles(string connectionName, RoleAction action);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		ScopedResponse<ServerStatistics> GetServerStatistics();

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		ScopedResponse<MailProcessingStatistics> GetMailProcessingStatistics();

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		[RequiredClaim("http://brarebex.de/mailgateway/identity/claims/read", "http://brarebex.de/mailgateway/identity/resources/environment")]
		EnvironmentInfo GetEnvironmentInfo();

		/// <summary>
		/// The target gateway role id is passed as a separate string beside the request object.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IList<ScopedResponseEntry<ExceptionDescription>> RemoveQueues(RemoveQueuesRequest request, string gatewayRoleId);
		#endregion

		#region Large File Support
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		IList<LargeFileEntry> GetLargeFileEntries(LargeFileEntryFilter filter);

		/// <summary>
		/// Like the other large-file actions, this returns nothing, so a fault is the only signal
		/// that the batch failed.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void ApproveQuarantinedLargeFiles(IList<string> ids);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void RescanQuarantinedLargeFiles(IList<string> ids);

		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		void RemoveLargeFiles(IList<string> ids);
		#endregion

		#region Update Management
		/// <summary>
		/// Exposes the update channel configuration as a single bool and shares the read claim on
		/// the environment resource with GetGatewayRoleStatus and GetEnvironmentInfo.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WebServiceInvocationFault))]
		[RequiredClaim("http://brarebex.de/mailgateway/identity/claims/read", "http://brarebex.de/mailgateway/identity/resources/environment")]
		bool GetUpdateChannelConfiguration();
		#endregion
	}
}
