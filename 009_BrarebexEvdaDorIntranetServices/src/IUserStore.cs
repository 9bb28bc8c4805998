/*
 * Contract for a user source with a Guid Id that receives its configuration through Initialize,
 * then lists users and resolves groups asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Brarebex.EvdaDor.IntranetServices
{
    public interface IUserStore
    {
        Guid Id { get; }

        void Initialize(UserSynchronizationConfigurationElement configuration);
        Task<IEnumerable<StoreUser>> GetUsersAsync(System.Threading.CancellationToken cancellationToken);
        
        /// <summary>
        /// Paged group search, where offset and count select a window of matches for filter, and it
        /// takes no cancellation token.
        /// </summary>
        Task<IEnumerable<GroupReference>> ResolveGroupAsync(string filter, int offset, int count);
        Task<GroupReference> ResolveGroupAsync(string groupId, CancellationToken cancellationToken);
    }
}
