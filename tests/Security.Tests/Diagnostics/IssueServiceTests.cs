/*
 * Checks which reports IssueService accepts: which status changes it takes, how it compares ids
 * and how the ignore list in its configuration section filters issues. ReportIssue returns true
 * only when it adds or updates an entry, and GetIssues shows the resulting entries with their
 * status.
 */
using System;
using System.Linq;
using Brarebex.EvdaDor.Diagnostics;
using Xunit;

namespace Security.Tests.Diagnostics
{
    public class IssueServiceTests
    {
        /// <summary>
        /// A minimal issue whose only varying part is its id; Format hands a format string and the
        /// id to the callback.
        /// </summary>
        private sealed class TestIssue : IIssue
        {
            public TestIssue(string id) => Id = id;
            public Severity Severity => Severity.Settings;
            public string Id { get; }
            public string ClaimResource => "http://brarebex.de/mailgateway/identity/resources/configuration";
            public void Format(FormatAction formatAction) => formatAction("Issue {0}", Id);
        }

        [Fact]
        public void IssuesAreRaisedAsPendingResolvedAndIgnoredByConfiguration()
        {
            // The configuration lists Tests.Ignored as an id to ignore.
            using (var environment = new DiagnosticsTestEnvironment(
                "<brarebex.evdador.issueservice><issuesToIgnore><issue id=\"Tests.Ignored\" /></issuesToIgnore></brarebex.evdador.issueservice>"))
            {
                var issues = new IssueService(environment.ConfigurationManager);
                var issue = new TestIssue("Tests.Disk");

                // An unknown issue is taken only as Pending, and only once per status.
                Assert.False(issues.ReportIssue(issue, IssueStatus.Resolved));
                Assert.True(issues.ReportIssue(issue, IssueStatus.Pending));
                Assert.False(issues.ReportIssue(issue, IssueStatus.Pending));
                Assert.Equal(IssueStatus.Pending, issues.GetIssues().Single().Status);

                // Ids compare without case.
                Assert.True(issues.ReportIssue(new TestIssue("TESTS.DISK"), IssueStatus.Resolved));
                Assert.Equal(IssueStatus.Resolved, issues.GetIssues().Single().Status);

                // An ignored id is never added, even as Pending.
                Assert.False(issues.ReportIssue(new TestIssue("Tests.Ignored"), IssueStatus.Pending));
                // PerformActionOnIssue throws ArgumentException for a known id as well as for an
                // unknown one.
                Assert.Throws<ArgumentException>(() => issues.PerformActionOnIssue("Tests.Disk"));
                Assert.Throws<ArgumentException>(() => issues.PerformActionOnIssue("Tests.Unknown"));

                // Removed drops the issue; the call reports no added or updated entry.
                Assert.False(issues.ReportIssue(issue, IssueStatus.Removed));
                Assert.Empty(issues.GetIssues());
            }
        }
    }
}
