/*
 * Tests UrlSafeguardNotificationService by calling its replication handler directly with a batch
 * of malicious-URL-visit artifacts. What the service does is recorded through fake notification
 * and template services, which reach it through Lazy wrappers. RecordingNotifications stores each
 * administrative mail with its domain and completes FirstSent on the first one. RecordingTemplates
 * stores each template name and model, or throws FileNotFoundException when Missing is set. The
 * first test checks which visits lead to a mail under default settings and what model the template
 * receives; the second checks that a missing template ends up in the trace and that no mail is
 * sent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Brarebex.EvdaDor.AntiSpam;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Net.Smtp;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.Text;
using Brarebex.EvdaDor.UrlSafeguard;
using Brarebex.Net;
using Brarebex.Text;
using Security.Tests.Diagnostics;
using Xunit;

namespace Security.Tests.UrlSafeguard
{
    /// <summary>
    /// A visit of a malicious URL reaches the server as a replication artifact; the notification service acknowledges the batch and sends the
    /// administrators of the recipient's domain a mail rendered from the "MaliciousUrlVisited" template.
    /// </summary>
    public class UrlSafeguardNotificationServiceTests
    {
        /// <summary>The notification settings with their registered defaults; sent mails are recorded.</summary>
        private sealed class RecordingNotifications : IUserNotificationConfiguration
        {
            /// <summary>
            /// RegisterNotification fills this map. For an id that was never registered,
            /// IsNotificationEnabled falls back to the caller's default.
            /// </summary>
            private readonly Dictionary<string, bool> _Defaults = new Dictionary<string, bool>();
            /// <summary>
            /// The send can finish after the handler returns, which is why the first test waits on
            /// FirstSent, so additions are made under a lock.
            /// </summary>
            public readonly List<(MailBuilder Mail, string Domain)> Sent = new List<(MailBuilder, string)>();
            /// <summary>
            /// TrySetResult is used so that a second mail does not throw. The test waits on this
            /// task for at most ten seconds.
            /// </summary>
            public readonly TaskCompletionSource<bool> FirstSent = new TaskCompletionSource<bool>();

            public void RegisterNotification(string id, bool defaultStatus) => _Defaults[id] = defaultStatus;
            public bool IsNotificationEnabled(string id, bool defaultValue) => _Defaults.TryGetValue(id, out bool value) ? value : defaultValue;
            /// <summary>
            /// Members the tests do not expect to be used throw NotSupportedException, so any call
            /// to them shows up as an error.
            /// </summary>
            public EmailAddressWithDisplayName GetNotificationAddressFor(EmailAddress recipient, string affectedOwnedDomain = null) => throw new NotSupportedException();
            public Task SendNotificationAsync(MailBuilder mailBuilder, EmailAddress recipient, string affectedOwnedDomain = null, Guid? relatedMailId = null, Func<EmailAddress, EmailAddress> replyAddressModificator = null) => throw new NotSupportedException();
            public bool IsNotificationAddress(EmailAddress address) => false;
            public bool IsAdministrativeAddressConfigurationOk() => true;

            public Task SendAdministrativeNotificationAsync(MailBuilder mailBuilder, string affectedOwnedDomain = null, Guid? relatedMailId = null)
            {
                lock (Sent)
                {
                    Sent.Add((mailBuilder, affectedOwnedDomain));
                }

                FirstSent.TrySetResult(true);
                return Task.CompletedTask;
            }
        }

        /// <summary>Plain-text templates that name the model's URL; the models asked for are recorded.</summary>
        private sealed class RecordingTemplates : ITemplateService
        {
            public readonly List<(string Name, object Model)> Rendered = new List<(string, object)>();
            /// <summary>
            /// When set, every GetRazorTemplate call throws before anything is recorded, so
            /// Rendered stays empty.
            /// </summary>
            public bool Missing;

            private sealed class Template : ITemplate
            {
                public object Model;
                public MailProperties MailProperties { get; } = new MailProperties { Subject = "Malicious URL visited" };
                public TemplateContentType ContentType => TemplateContentType.Text;
                /// <summary>
                /// Writes only the model's OriginalUrl. The cast throws if the service passes any
                /// other model type.
                /// </summary>
                public void Execute(TextWriter output, bool escapeHtml = true) => output.Write(((MaliciousUrlVisitedModel)Model).OriginalUrl);
            }

            public string TemplatePath => Path.GetTempPath();

            public ITemplate GetRazorTemplate<T>(string templatePath, T model) where T : class
            {
                if (Missing)
                {
                    throw new FileNotFoundException("The template is not in the folder.", templatePath + ".cshtml");
                }

                lock (Rendered)
                {
                    Rendered.Add((templatePath, model));
                }

                return new Template { Model = model };
            }

            public T GetTemplate<T>(string name) where T : new() => throw new NotSupportedException();
        }

        private static readonly DiagnosticsTestEnvironment TestEnvironment = new DiagnosticsTestEnvironment(string.Empty);

        private static SendMaliciousUrlVisitedNotificationReplicationArtifact Visit(string recipient, params (DateTimeOffset, string, bool)[] previousVisits) =>
            new SendMaliciousUrlVisitedNotificationReplicationArtifact(
                new Uri("http://malicious.example/" + recipient), EmailAddress.Parse(recipient), DateTimeOffset.Now, IPAddress.Parse("192.0.2.7"),
                previousVisits.Length == 0
                    ? null
                    : new Dictionary<string, IReadOnlyCollection<(DateTimeOffset VisitedOn, string ClientAddress, bool IsMalicious)>>
                    {
                        // Each unnamed tuple is cast to the named tuple type that the dictionary's
                        // collections hold.
                        ["colleague@example.org"] = previousVisits.Select(v => ((DateTimeOffset VisitedOn, string ClientAddress, bool IsMalicious))v).ToList()
                    });

        [Fact]
        public async Task OnlyAFirstMaliciousVisitAfterHarmlessOnesIsNotifiedByDefault()
        {
            var diagnostics = new DiagnosticsService(TestEnvironment.ConfigurationManager);
            // Resolving this Lazy throws, so any use of the database during the test would raise
            // an error.
            var server = new ServerReplicationService(new Lazy<IDatabaseService>(() => throw new InvalidOperationException("No SQL Server is configured.")),
                                                      new UncheckedDatabaseMonitor(), diagnostics, new IssueService(TestEnvironment.ConfigurationManager));
            var notifications = new RecordingNotifications();
            var templates = new RecordingTemplates();
            var service = new UrlSafeguardNotificationService(server, new Lazy<IUserNotificationConfiguration>(() => notifications), new Lazy<ITemplateService>(() => templates), diagnostics);

            // By default only the notification for a first malicious visit with (harmless) previous visits is on: a
            // visit without history and one after an earlier malicious visit are acknowledged without a mail.
            DateTimeOffset yesterday = DateTimeOffset.Now.AddDays(-1);
            var artifacts = new[]
            {
                Visit("nohistory@example.org"),
                Visit("again@example.net", (yesterday, "192.0.2.1", true)),
                Visit("first@example.com", (yesterday, "192.0.2.1", false), (yesterday.AddHours(1), "192.0.2.2", false))
            };
            // The replication serializer can't write the artifact's IPAddress (its ScopeId throws for IPv4), so the
            // batch is handed to the handler the service subscribed with.
            var batch = artifacts.Select(a => new ArtifactInfo<SendMaliciousUrlVisitedNotificationReplicationArtifact>(Guid.NewGuid(), a, "gateway")).ToList();
            // The handler returns the ids of the artifacts it acknowledges. All three are
            // expected, including the two that get no mail.
            Assert.Equal(batch.Select(a => a.Id),
                         service.ProcessSendMaliciousUrlVisitedNotificationReplicationArtifact(
                             new ReplicationData<SendMaliciousUrlVisitedNotificationReplicationArtifact>(batch, server)));

            // WhenAny returns FirstSent's task only if a mail was sent within ten seconds.
            // Otherwise it returns the delay task, and Assert.Same fails.
            Assert.Same(notifications.FirstSent.Task, await Task.WhenAny(notifications.FirstSent.Task, Task.Delay(TimeSpan.FromSeconds(10))));
            (MailBuilder mail, string domain) = Assert.Single(notifications.Sent);
            Assert.NotNull(mail);
            Assert.Equal("example.com", domain);
            (string name, object model) = Assert.Single(templates.Rendered);
            Assert.Equal("MaliciousUrlVisited", name);
            var visited = Assert.IsType<MaliciousUrlVisitedModel>(model);
            Assert.Equal(new Uri("http://malicious.example/first@example.com"), visited.OriginalUrl);
            // Both previous visits are filed under the single colleague address, so there is one
            // previous visitor. Its last visit is the later one, an hour after yesterday's.
            Assert.True(visited.HasSinglePreviousVisitor);
            Assert.Equal(yesterday.AddHours(1), Assert.Single(visited.PreviousVisitors).LastVisit.VisitedOn);
        }

        [Fact]
        public void AMissingTemplateIsLoggedAndNotThrownFromTheFireAndForgetSend()
        {
            var diagnostics = new DiagnosticsService(TestEnvironment.ConfigurationManager);
            var server = new ServerReplicationService(new Lazy<IDatabaseService>(() => throw new InvalidOperationException("No SQL Server is configured.")),
                                                      new UncheckedDatabaseMonitor(), diagnostics, new IssueService(TestEnvironment.ConfigurationManager));
            var notifications = new RecordingNotifications();
            var service = new UrlSafeguardNotificationService(server, new Lazy<IUserNotificationConfiguration>(() => notifications),
                                                              new Lazy<ITemplateService>(() => new RecordingTemplates { Missing = true }), diagnostics);
            var log = new StringWriter();
            // The service's trace category is looked up by its name. With the level set to Error
            // and a text listener added, the log captures only error events.
            TraceSource trace = diagnostics.TraceCategories.Single(c => c.Name == "URL Safeguard notification").TraceSource;
            trace.Switch.Level = SourceLevels.Error;
            trace.Listeners.Add(new TextWriterTraceListener(log));

            // The template is looked up before the first await, so the failure is logged before the batch is acknowledged. An exception
            // escaping the async void method would end the process (here xunit's synchronization context catches it and fails the test).
            var batch = new[] { new ArtifactInfo<SendMaliciousUrlVisitedNotificationReplicationArtifact>(Guid.NewGuid(), Visit("first@example.com", (DateTimeOffset.Now.AddDays(-1), "192.0.2.1", false)), "gateway") };
            service.ProcessSendMaliciousUrlVisitedNotificationReplicationArtifact(new ReplicationData<SendMaliciousUrlVisitedNotificationReplicationArtifact>(batch, server));

            // Contains is used because the listener writes the source name before the level, the
            // event id and the message.
            Assert.Contains("Error: 34892 : Sending an administrative notification for visiting a malicious URL failed.", log.ToString());
            // The template lookup failed, so no administrative mail was recorded.
            Assert.Empty(notifications.Sent);
        }
    }
}
