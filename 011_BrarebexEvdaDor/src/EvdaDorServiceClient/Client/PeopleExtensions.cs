using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models;
using Microsoft.Rest;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client
{
    /// <summary>
    /// Extension methods for People.
    /// </summary>
    public static class PeopleExtensions
    {
        /// <summary>
        /// Gets all available synchronized groups.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        public static IList<GroupReference> GetGroups(this IPeople operations)
        {
            // Blocks the calling thread until the request finishes; ConfigureAwait(false) in the
            // async overload keeps the continuation off a captured context, so this wait cannot
            // deadlock on a single-threaded synchronization context.
            return operations.GetGroupsAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Gets all available synchronized groups.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='cancellationToken'>
        /// The cancellation token.
        /// </param>
        public static async Task<IList<GroupReference>> GetGroupsAsync(this IPeople operations, CancellationToken cancellationToken = default(CancellationToken))
        {
            // No custom headers are sent, hence the null; the response object is disposed when the
            // using block ends, so only the deserialized body leaves this method.
            using (var _result = await operations.GetGroupsWithHttpMessagesAsync(null, cancellationToken).ConfigureAwait(false))
            {
                // The body is read before disposal and returned as is; an empty list or null
                // reflects what the service sent, with no replacement here.
                return _result.Body;
            }
        }

        /// <summary>
        /// Gets an available synchronized group.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='id'>
        /// The directory id for the request.
        /// </param>
        public static GroupReference GetGroup(this IPeople operations, string id)
        {
            // Synchronous wrapper; exceptions from the HTTP call surface directly from GetResult
            // rather than wrapped in an AggregateException.
            return operations.GetGroupAsync(id).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Gets an available synchronized group.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='id'>
        /// The directory id for the request.
        /// </param>
        /// <param name='cancellationToken'>
        /// The cancellation token.
        /// </param>
        public static async Task<GroupReference> GetGroupAsync(this IPeople operations, string id, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The id is passed through unchanged; any check on null or empty values happens in the
            // call that builds the request, not here.
            using (var _result = await operations.GetGroupWithHttpMessagesAsync(id, null, cancellationToken).ConfigureAwait(false))
            {
                // Returned before the response is disposed, so callers never hold a reference to
                // the disposed HTTP message.
                return _result.Body;
            }
        }

        /// <summary>
        /// Get all owned domains.
        /// </summary>
        /// <remarks>
        /// Get all owned domains of the company and sub customers of the MSP license.
        /// </remarks>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        public static IList<OwnedDomain> GetOwnedDomains(this IPeople operations)
        {
            // Blocking variant of GetOwnedDomainsAsync; the list covers the company and the sub
            // customers of the license.
            return operations.GetOwnedDomainsAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Get all owned domains.
        /// </summary>
        /// <remarks>
        /// Get all owned domains of the company and sub customers of the MSP license.
        /// </remarks>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='cancellationToken'>
        /// The cancellation token.
        /// </param>
        public static async Task<IList<OwnedDomain>> GetOwnedDomainsAsync(this IPeople operations, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Null means no extra request headers; disposing the response frees the underlying
            // HTTP message once the body is taken.
            using (var _result = await operations.GetOwnedDomainsWithHttpMessagesAsync(null, cancellationToken).ConfigureAwait(false))
            {
                // The deserialized list is independent of the response wrapper, so it stays usable
                // after disposal.
                return _result.Body;
            }
        }

        /// <summary>
        /// Adds a new owned domain.
        /// </summary>
        /// <remarks>
        /// Adds a new owned domain.
        /// </remarks>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='domain'>
        /// The domain to add.
        /// </param>
        public static void AddOwnedDomains(this IPeople operations, OwnedDomainCreateModel domain)
        {
            // Nothing is returned; success is known only by the absence of an exception, and a
            // failed request throws here.
            operations.AddOwnedDomainsAsync(domain).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Adds a new owned domain.
        /// </summary>
        /// <remarks>
        /// Adds a new owned domain.
        /// </remarks>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='domain'>
        /// The domain to add.
        /// </param>
        /// <param name='cancellationToken'>
        /// The cancellation token.
        /// </param>
        public static async Task AddOwnedDomainsAsync(this IPeople operations, OwnedDomainCreateModel domain, CancellationToken cancellationToken = default(CancellationToken))
        {
            (await operations.AddOwnedDomainsWithHttpMessagesAsync(domain, null, cancellationToken).ConfigureAwait(false)).Dispose();
        }

        /// <summary>
        /// Updates an owned domain.
        /// </summary>
        /// <remarks>
        /// Updates an owned domain.
        /// </remarks>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='domain'>
        /// The domain.
        /// </param>
        /// <param name='model'>
        /// The owned domain model.
        /// </param>
        public static void SetOwnedDomain(this IPeople operations, string domain, OwnedDomainUpdateModel model)
        {
            // The domain string names the entry to change and the model carries the new values;
            // both are sent as given.
            operations.SetOwnedDomainAsync(domain, model).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Updates an owned domain.
        /// </summary>
        /// <remarks>
        /// Updates an owned domain.
        /// </remarks>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='domain'>
        /// The domain.
        /// </param>
        /// <param name='model'>
        /// The owned domain model.
        /// </param>
        /// <param name='cancellationToken'>
        /// The cancellation token.
        /// </param>
        public static async Task SetOwnedDomainAsync(this IPeople operations, string domain, OwnedDomainUpdateModel model, CancellationToken cancellationToken = default(CancellationToken))
        {
            (await operations.SetOwnedDomainWithHttpMessagesAsync(domain, model, null, cancellationToken).ConfigureAwait(false)).Dispose();
        }

        /// <summary>
        /// Deletes an owned domain.
        /// </summary>
        /// <remarks>
        /// Deletes an owned domain.
        /// </remarks>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='domain'>
        /// The domain to delete.
        /// </param>
        public static void DeleteOwnedDomain(this IPeople operations, string domain)
        {
            // Blocks until the delete completes; no result is returned, so a failure is only
            // reported by an exception.
            operations.DeleteOwnedDomainAsync(domain).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Deletes an owned domain.
        /// </summary>
        /// <remarks>
        /// Deletes an owned domain.
        /// </remarks>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='domain'>
        /// The domain to delete.
        /// </param>
        /// <param name='cancellationToken'>
        /// The cancellation token.
        /// </param>
        public static async Task DeleteOwnedDomainAsync(this IPeople operations, string domain, CancellationToken cancellationToken = default(CancellationToken))
        {
            (await operations.DeleteOwnedDomainWithHttpMessagesAsync(domain, null, cancellationToken).ConfigureAwait(false)).Dispose();
        }
    }
}
