/*
 * Bundles a mail address's status with the certificates and PGP keys associated with it.
 */
using System.Collections.Generic;

using Brarebex.EvdaDor.WebServices;

namespace Brarebex.EvdaDor.IntranetServices
{
    public sealed class MailAddressDetails
    {
        public MailAddressStatus Status { get; set; }

        public IList<CertificateSummary> AssociatedCertificates { get; set; }

        public IList<PgpKeySummary> AssociatedPgpKeys { get; set; }
    }
}
