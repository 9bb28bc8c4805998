using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

using JetBrains.Annotations;

using Brarebex.Net;

namespace Brarebex.EvdaDor.Security.Cryptography
{
    /// <summary>
    /// Looks up and publishes certificates in the OpenKeys directory.
    /// </summary>
    public interface IOpenKeysService
    {
        /// <summary>
        /// Retrieves all certificates the directory holds for the given address; empty if it holds none.
        /// </summary>
        Task<IEnumerable<X509Certificate2>> GetCertificatesAsync([NotNull] EmailAddress address, CancellationToken cancellationToken);

        /// <summary>
        /// Publishes the given certificates; failures are reported to the administrator.
        /// </summary>
        Task PublishCertificatesAsync([NotNull, ItemNotNull] IEnumerable<X509Certificate2> certificates, bool overwrite, CancellationToken cancellationToken);
    }
}
