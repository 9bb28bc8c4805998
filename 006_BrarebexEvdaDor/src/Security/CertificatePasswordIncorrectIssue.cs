/*
 * Reports an error-severity issue about an incorrect certificate password for one certificate
 * store. The message goes to the caller's format action: resolved text if the issue is solved,
 * otherwise a prefix plus a suffix chosen by the current service role.
 */
using System.Text;

using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Properties;

namespace Brarebex.EvdaDor.Security
{
    internal class CertificatePasswordIncorrectIssue : IIssue
    {
        private readonly CertificateStoreId _StoreName;
        private readonly bool _IsSolved;

        public CertificatePasswordIncorrectIssue(CertificateStoreId storeName, bool isSolved)
        {
            _StoreName = storeName;
            _IsSolved = isSolved;
        }

        /// <summary>
        /// Including the store name lets issues for different stores carry different ids.
        /// </summary>
        public string Id => nameof(CertificatePasswordIncorrectIssue) + "." + _StoreName;

        public Severity Severity => Severity.Error;

        public string ClaimResource => "http://brarebex.de/mailgateway/identity/resources/configuration";

        public void Format(FormatAction formatAction)
        {
            // A solved issue reports only the resolved text and skips the role-specific message.
            if (_IsSolved)
            {
                formatAction(Resources.CertificatePasswordIncorrectIssue_Resolved);
                return;
            }

            var stringBuilder = new StringBuilder();
            stringBuilder.Append(Resources.CertificatePasswordIncorrectIssue_New_Prefix);
            // Any role other than Intranet gets the gateway suffix.
            stringBuilder.Append(ServiceManagement.CurrentRole == EvdaDorRoles.Intranet ? Resources.CertificatePasswordIncorrectIssue_New_SuffixForIntranetRole : Resources.CertificatePasswordIncorrectIssue_New_SuffixForGatewayRole);

            formatAction(stringBuilder.ToString());
        }
    }
}
