using System.Collections.Generic;
using System.Threading.Tasks;

using Brarebex.EvdaDor.Configuration;

namespace Brarebex.EvdaDor.ServiceConfiguration
{
    /// <summary>
    /// Defines a facet to manage DKIM keys from EvdaDor's configuration.
    /// </summary>
    public interface IDkimKeyConfiguration
    {
        /// <summary>
        /// Adds a DKIM key to the configuration.
        /// </summary>
        /// <param name="configuration">The key to add.</param>
        /// <returns>
        /// A <see cref="Task"/> that will complete after the DKIM key has been added.
        /// </returns>
        Task AddAsync(DkimKeyConfiguration configuration);

        /// <summary>
        /// Updates a DKIM key that already exists in database to contain new values.
        /// </summary>
        /// <param name="configuration">The updated key.</param>
        /// <returns>
        /// A <see cref="Task"/> that will complete after the DKIM key has been saved to the database.
        /// </returns>
        Task UpdateAsync(DkimKeyConfiguration configuration);

        /// <summary>
        /// Removes a DKIM key from the configuration.
        /// </summary>
        /// <param name="domain">The domain for which to remove the DKIM key.</param>
        /// <param name="name">The name of the DKIM key to remove.</param>
        /// <returns>
        /// A <see cref="Task"/> that will complete after the DKIM key has been removed.
        /// </returns>
        Task RemoveAsync(string domain, string name);

        /// <summary>
        /// Gets all DKIM keys from the configuration.
        /// </summary>
        /// <returns>
        /// A <see cref="Task"/> that contains all DKIM keys from the configuration when it completes.
        /// </returns>
        Task<IEnumerable<DkimKeyConfiguration>> GetAllAsync();

        /// <summary>
        /// Tries to retrieve DKIM configuration for a given domain and
        /// name from the configuration.
        /// </summary>
        /// <param name="domain">The domain to scan for.</param>
        /// <param name="name">The name of the DKIM key to retrieve.</param>
        /// <param name="configuration">The DKIM configuration element if it existed.</param>
        /// <returns><c>True</c> if the domain could be found, or <c>False</c> if there was no configured DKIM key.</returns>
        bool TryGet(string domain, string name, out DkimKeyConfiguration configuration);
    }
}
