/*
 * Listens for replicated malicious-URL-visit artifacts and turns the qualifying ones into
 * administrative notification mails. The constructor registers two notification switches, a trace
 * category and the replication subscription, so creating the service is what wires it up. For each
 * replicated batch, the switches choose the filter mode of GetFirstTimeVisitArtifacts. Each
 * artifact it yields becomes a MaliciousUrlVisitedModel, which is rendered through the
 * MaliciousUrlVisited Razor template and sent. Sending runs through an async void method, so the
 * batch's ids can be returned before any mail has finished sending.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using InfiniTec.Collection.Generic;
using InfiniTec.Diagnostics;

using JetBrains.Annotations;

using Brarebex.EvdaDor.AntiSpam;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Net.Smtp;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Text;

#pragma warning disable VSTHRD100 // Avoid async void methods
namespace Brarebex.EvdaDor.UrlSafeguard
{
    [UsedImplicitly]
    public class UrlSafeguardNotificationService
    {
        private readonly Trace _Trace = new Trace("Brarebex.EvdaDor.UrlSafeguard.UrlSafeguardNotificationService");
        private readonly Lazy<IUserNotificationConfiguration> _UserNotificationConfiguration;

        private readonly Lazy<ITemplateService> _TemplateService;

        /// <summary>
        /// Keys of the two notification switches. The same strings register the switches and query
        /// them for each batch, so both uses must stay in step.
        /// </summary>
        private const string UrlSafeguardNotificationMaliciousLinkVisitedFirstTime =
           "UrlSafeguard.MaliciousLinkVisitedFirstTime";
        private const string UrlSafeguardNotificationMaliciousLinkVisitedFirstTimeWithPreviousVisits =
            "UrlSafeguard.MaliciousLinkVisitedFirstTimeWithPreviousVisits";

        public UrlSafeguardNotificationService(
            [NotNull] IReplicationService replicationService,
            [NotNull] Lazy<IUserNotificationConfiguration> userNotificationConfiguration,
            [NotNull] Lazy<ITemplateService> templateService,
            [NotNull] IDiagnosticsService diagnosticsService)
        {
            if (replicationService is null)
            {
                throw new ArgumentNullException(nameof(replicationService));
            }

            if (diagnosticsService is null)
            {
                throw new ArgumentNullException(nameof(diagnosticsService));
            }

            _UserNotificationConfiguration = userNotificationConfiguration ?? throw new ArgumentNullException(nameof(userNotificationConfiguration));
            _TemplateService = templateService ?? throw new ArgumentNullException(nameof(templateService));

            // The first switch is registered off by default and the second on, which matches the
            // defaults passed to IsNotificationEnabled during processing.
            _UserNotificationConfiguration.Value.RegisterNotification(UrlSafeguardNotificationMaliciousLinkVisitedFirstTime, false);
            _UserNotificationConfiguration.Value.RegisterNotification(UrlSafeguardNotificationMaliciousLinkVisitedFirstTimeWithPreviousVisits, true);

            diagnosticsService.RegisterTraceCategory("URL Safeguard notification", _Trace);

            replicationService.SubscribeTo<SendMaliciousUrlVisitedNotificationReplicationArtifact>(
                ProcessSendMaliciousUrlVisitedNotificationReplicationArtifact);
        }

        internal IEnumerable<Guid> ProcessSendMaliciousUrlVisitedNotificationReplicationArtifact(
            ReplicationData<SendMaliciousUrlVisitedNotificationReplicationArtifact> data)
        {
            // With the first switch on, onlyWithPreviousVisits is false and artifacts without
            // previous visitors are sent as well. With only the second switch on, those artifacts
            // are skipped. In both cases, artifacts whose previous visits are all non-malicious
            // are sent.
            bool firstTimeVisit =
                _UserNotificationConfiguration.Value.IsNotificationEnabled(UrlSafeguardNotificationMaliciousLinkVisitedFirstTime, false);
            bool firstTimeVisitWithPreviousVisits =
                _UserNotificationConfiguration.Value.IsNotificationEnabled(
                    UrlSafeguardNotificationMaliciousLinkVisitedFirstTimeWithPreviousVisits, true);

            if (firstTimeVisit || firstTimeVisitWithPreviousVisits)
            {
                foreach (SendMaliciousUrlVisitedNotificationReplicationArtifact artifact in
                    GetFirstTimeVisitArtifacts(data.Artefacts.Select(x => x.Artifact), !firstTimeVisit))
                {
                    SendAdministrativeNotification(artifact);
                }
            }

            // Return all processed artefacts so that the replication service can delete them.
            return data.Artefacts.Select(x => x.Id);
        }

        /// <summary>
        /// Lazily yields the artifacts to notify about; each one is evaluated only as the caller's
        /// foreach advances.
        /// </summary>
        private static IEnumerable<SendMaliciousUrlVisitedNotificationReplicationArtifact> GetFirstTimeVisitArtifacts(
            IEnumerable<SendMaliciousUrlVisitedNotificationReplicationArtifact> artifacts,
            bool onlyWithPreviousVisits)
        {
            foreach (SendMaliciousUrlVisitedNotificationReplicationArtifact artifact in artifacts)
            {
                // A null or empty previous-visitor map counts as a first visit, and the artifact
                // passes only when onlyWithPreviousVisits is false.
                if (artifact.PreviousVisitors.IsNullOrEmpty())
                {
                    if (!onlyWithPreviousVisits)
                    {
                        yield return artifact;
                    }

                    continue;
                }

                // Any earlier visit flagged malicious, under any recipient key, suppresses the
                // notification. For example, {a: [(t1, ip, false)], b: [(t2, ip, true)]} is
                // skipped, while the same map with b's flag set to false is yielded.
                if (artifact.PreviousVisitors.Any(x => x.Value.Any(y => y.IsMalicious)))
                {
                    continue;
                }

                if (onlyWithPreviousVisits && !artifact.PreviousVisitors.Any())
                {
                    continue;
                }

                yield return artifact;
            }
        }

        /// <summary>
        /// Because this is async void, every exception has to be caught inside; the try block
        /// covers rendering the template and the send step.
        /// </summary>
        private async void SendAdministrativeNotification(SendMaliciousUrlVisitedNotificationReplicationArtifact artifact)
        {
            // Converts the replicated dictionary into the model's types. Each key becomes a
            // PreviousUrlVisits recipient and each tuple becomes a PreviousUrlVisit, in the same
            // order as the tuples.
            IReadOnlyCollection<PreviousUrlVisits> previousVisitors = artifact
                .PreviousVisitors
                .Select(x => new PreviousUrlVisits(
                    x.Key,
                    x.Value.Select(y => new PreviousUrlVisit(y.VisitedOn, y.ClientAddress, y.IsMalicious)).MaterializeIfRequired()))
                .MaterializeIfRequired();

            var model = new MaliciousUrlVisitedModel(
                artifact.OriginalUrl,
                artifact.Recipient,
                artifact.VisitedOn,
                artifact.ClientAddress,
                previousVisitors);

            try
            {
                // Renders the MaliciousUrlVisited template with the model. Names handed to the
                // resolver lambda are combined with the template service's TemplatePath.
                MailBuilder mailBuilder = _TemplateService.Value
                    .GetRazorTemplate("MaliciousUrlVisited", model)
                    .CreateMailBuilder(s => Path.Combine(_TemplateService.Value.TemplatePath, s));

                // The mail is routed by the domain of the mail recipient, not by the client that
                // clicked.
                await _UserNotificationConfiguration.Value.SendAdministrativeNotificationAsync(mailBuilder, model.Recipient.Domain);
            }
            catch (Exception e)
            {
                // Failures are only traced, under event id 34892. The method ends normally either
                // way, so the batch handler still returns this artifact's id.
                _Trace.ExceptionAsError(
                    34892,
                    e,
                    "Sending an administrative notification for visiting a malicious URL failed."
                    );
            }
        }
    }
}
