// Smallest version written by helper "cert"; the type belongs to "openkeys".
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Brarebex.EvdaDor.Security.Cryptography
{
    /// <summary>
    /// Publishes certificates to the OpenKeys directory and looks them up there.
    /// </summary>
    public interface IOpenKeysService
    {
        /// <summary>
        /// Publishes the certificates; <paramref name="overwrite"/> replaces certificates already published.
        /// </summary>
        Task PublishCertificatesAsync(IEnumerable<X509Certificate2> certificates, bool overwrite, CancellationToken cancellationToken);
    }
}
