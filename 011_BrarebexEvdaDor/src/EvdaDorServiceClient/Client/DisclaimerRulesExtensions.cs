namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client
{
    using Models;
    using Microsoft.Rest;
    using System.Collections;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Extension methods for DisclaimerRules.
    /// </summary>
    public static partial class DisclaimerRulesExtensions
    {
            /// <summary>
            /// Gets a list of all Disclaimer Rules
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            public static IList<DisclaimerRuleInfo> Get(this IDisclaimerRules operations)
            {
                // The blocking form waits on the async call with GetAwaiter().GetResult(), so a
                // failure surfaces as the original exception rather than an AggregateException.
                // The asynchronous form uses ConfigureAwait(false), which keeps this wait from
                // deadlocking on a captured synchronization context.
                return operations.GetAsync().GetAwaiter().GetResult();
            }

            /// <summary>
            /// Gets a list of all Disclaimer Rules
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async Task<IList<DisclaimerRuleInfo>> GetAsync(this IDisclaimerRules operations, CancellationToken cancellationToken = default(CancellationToken))
            {
                // The response wrapper owns the HTTP request and response, so it is disposed on
                // leaving this block; only the deserialized Body is returned. Passing null means
                // no custom request headers are sent.
                using (var _result = await operations.GetWithHttpMessagesAsync(null, cancellationToken).ConfigureAwait(false))
                {
                    // Body is whatever the service deserialized; an empty rule list comes back as
                    // an empty or null list depending on the response, so callers should handle
                    // both.
                    return _result.Body;
                }
            }

            /// <summary>
            /// Gets a single disclaimer rule
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            public static DisclaimerRuleInfo GetById(this IDisclaimerRules operations, int id)
            {
                // Blocking wrapper over GetByIdAsync with no cancellation token, so it cannot be
                // cancelled once started.
                return operations.GetByIdAsync(id).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Gets a single disclaimer rule
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async Task<DisclaimerRuleInfo> GetByIdAsync(this IDisclaimerRules operations, int id, CancellationToken cancellationToken = default(CancellationToken))
            {
                // The id is passed through unchanged; this method does no range check, so zero or
                // negative values are left to the service to reject.
                using (var _result = await operations.GetByIdWithHttpMessagesAsync(id, null, cancellationToken).ConfigureAwait(false))
                {
                    // As with the list call, the wrapper is disposed here and only the single rule
                    // object is handed back.
                    return _result.Body;
                }
            }

            /// <summary>
            /// Update a disclaimer rule
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='disclaimer'>
            /// Updated disclaimer rule
            /// </param>
            public static void Update(this IDisclaimerRules operations, int id, DisclaimerRule disclaimer)
            {
                // Update has no result body, so the blocking form only waits for completion; a
                // service error is raised as an exception from this call.
                operations.UpdateAsync(id, disclaimer).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Update a disclaimer rule
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='disclaimer'>
            /// Updated disclaimer rule
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async Task UpdateAsync(this IDisclaimerRules operations, int id, DisclaimerRule disclaimer, CancellationToken cancellationToken = default(CancellationToken))
            {
                (await operations.UpdateWithHttpMessagesAsync(id, disclaimer, null, cancellationToken).ConfigureAwait(false)).Dispose();
            }

            /// <summary>
            /// Deletes a disclaimer rule
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            public static void Delete(this IDisclaimerRules operations, int id)
            {
                // Delete returns nothing; the wrapper is disposed immediately in DeleteAsync
                // because only the completion and any thrown error matter.
                operations.DeleteAsync(id).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Deletes a disclaimer rule
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async Task DeleteAsync(this IDisclaimerRules operations, int id, CancellationToken cancellationToken = default(CancellationToken))
            {
                (await operations.DeleteWithHttpMessagesAsync(id, null, cancellationToken).ConfigureAwait(false)).Dispose();
            }

            /// <summary>
            /// Adds a new disclaimer rule
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            public static EntityId Add(this IDisclaimerRules operations, DisclaimerRule disclaimer)
            {
                // Blocks until the rule is stored and its identity is returned.
                return operations.AddAsync(disclaimer).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Adds a new disclaimer rule
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async Task<EntityId> AddAsync(this IDisclaimerRules operations, DisclaimerRule disclaimer, CancellationToken cancellationToken = default(CancellationToken))
            {
                // The new rule's identity is taken from the response body before the wrapper is
                // disposed; reading it after disposal is not needed because Body is already
                // materialized.
                using (var _result = await operations.AddWithHttpMessagesAsync(disclaimer, null, cancellationToken).ConfigureAwait(false))
                {
                    // The returned EntityId is the key to pass to GetById, Update or Delete for
                    // the rule just added.
                    return _result.Body;
                }
            }

            /// <summary>
            /// Create the default disclaimers
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            public static void CreateDefaultRules(this IDisclaimerRules operations)
            {
                // Waits for the service to create its default disclaimer set; the response carries
                // no body, so completion without an exception is the only success signal.
                operations.CreateDefaultRulesAsync().GetAwaiter().GetResult();
            }

            /// <summary>
            /// Create the default disclaimers
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async Task CreateDefaultRulesAsync(this IDisclaimerRules operations, CancellationToken cancellationToken = default(CancellationToken))
            {
                (await operations.CreateDefaultRulesWithHttpMessagesAsync(null, cancellationToken).ConfigureAwait(false)).Dispose();
            }

    }
}
