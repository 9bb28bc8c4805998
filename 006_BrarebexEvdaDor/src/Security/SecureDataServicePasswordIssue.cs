/*
 * Reports a problem with the secure data service's encryption password as an issue of error
 * severity, with a message that tells whether the issue is present or resolved.
 */
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Properties;

namespace Brarebex.EvdaDor.Security
{
    internal class SecureDataServicePasswordIssue : IIssue
    {
        private readonly bool _IssuePresent;

        public SecureDataServicePasswordIssue(bool issuePresent)
        {
            _IssuePresent = issuePresent;
        }

        public Severity Severity => Severity.Error;

        public string Id => nameof(SecureDataServicePasswordIssue);

        public string ClaimResource => "http://brarebex.de/mailgateway/identity/resources/configuration";

        public void Format(FormatAction formatAction)
        {
            // Uses the new-issue text while the flag is set and the resolved text otherwise.
            formatAction(_IssuePresent ? Resources.SecureDataServicePasswordIssue_New : Resources.SecureDataServicePasswordIssue_Resolved);
        }
    }
}
