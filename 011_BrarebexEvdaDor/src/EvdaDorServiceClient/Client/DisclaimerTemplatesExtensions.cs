namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client
{
    using Models;

    /// <summary>
    /// Extension methods for DisclaimerTemplates.
    /// </summary>
    public static class DisclaimerTemplatesExtensions
    {
            /// <summary>
            /// Gets all disclaimers.
            /// </summary>
            /// <remarks>
            /// Gets all disclaimers used.
            /// </remarks>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            public static System.Collections.Generic.IList<Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models.DisclaimerTemplateInfo> Get(this IDisclaimerTemplates operations)
            {
                // This blocks the calling thread until the request finishes.
                // GetAwaiter().GetResult() rethrows the original exception, such as a failed HTTP
                // status or a deserialization error, instead of wrapping it in an
                // AggregateException the way .Result or Wait() would.
                return operations.GetAsync().GetAwaiter().GetResult();
            }

            /// <summary>
            /// Gets all disclaimers.
            /// </summary>
            /// <remarks>
            /// Gets all disclaimers used.
            /// </remarks>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async System.Threading.Tasks.Task<System.Collections.Generic.IList<Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models.DisclaimerTemplateInfo>> GetAsync(this IDisclaimerTemplates operations, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
            {
                // ConfigureAwait(false) lets the rest of this method run without the caller's
                // synchronization context. The blocking Get wrapper relies on this: if the
                // continuation had to return to a single-threaded context that the wrapper is
                // blocking, the call would deadlock. Keep ConfigureAwait(false) on every await in
                // this class. The null argument sends no extra request headers.
                using (var _result = await operations.GetWithHttpMessagesAsync(null, cancellationToken).ConfigureAwait(false))
                {
                    // Body is already deserialized by the time the response returns, so the list
                    // stays usable after the using block disposes the response and its HTTP
                    // messages. Returning the response itself instead would hand the caller a
                    // disposed object.
                    return _result.Body;
                }
            }

            /// <summary>
            /// Gets the disclaimer.
            /// </summary>
            /// <remarks>
            /// Gets the disclaimer with the provided id.
            /// </remarks>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='id'>
            /// </param>
            public static Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models.DisclaimerTemplateInfo GetById(this IDisclaimerTemplates operations, int id)
            {
                // This is the blocking form of GetByIdAsync, with the same exception behavior as
                // Get.
                return operations.GetByIdAsync(id).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Gets the disclaimer.
            /// </summary>
            /// <remarks>
            /// Gets the disclaimer with the provided id.
            /// </remarks>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='id'>
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async System.Threading.Tasks.Task<Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models.DisclaimerTemplateInfo> GetByIdAsync(this IDisclaimerTemplates operations, int id, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
            {
                // The id goes to the server unchecked, so zero or a negative value reaches the
                // server as given. The server's reply decides what an unknown id does.
                using (var _result = await operations.GetByIdWithHttpMessagesAsync(id, null, cancellationToken).ConfigureAwait(false))
                {
                    // Only the deserialized template is returned; the status code and headers are
                    // dropped when the response is disposed.
                    return _result.Body;
                }
            }

            /// <summary>
            /// Updates a disclaimer.
            /// </summary>
            /// <remarks>
            /// Updates a disclaimer in the draft configuration.
            /// </remarks>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='id'>
            /// </param>
            /// <param name='disclaimer'>
            /// </param>
            public static void Update(this IDisclaimerTemplates operations, int id, Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models.DisclaimerTemplate disclaimer)
            {
                // This blocks until the server answers. The response has no body, so success is
                // shown only by the absence of an exception.
                operations.UpdateAsync(id, disclaimer).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Updates a disclaimer.
            /// </summary>
            /// <remarks>
            /// Updates a disclaimer in the draft configuration.
            /// </remarks>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='id'>
            /// </param>
            /// <param name='disclaimer'>
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async System.Threading.Tasks.Task UpdateAsync(this IDisclaimerTemplates operations, int id, Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models.DisclaimerTemplate disclaimer, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
            {
                (await operations.UpdateWithHttpMessagesAsync(id, disclaimer, null, cancellationToken).ConfigureAwait(false)).Dispose();
            }

            /// <summary>
            /// Removes a disclaimer.
            /// </summary>
            /// <remarks>
            /// Removes a disclaimer in the draft configuration.
            /// </remarks>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='id'>
            /// </param>
            public static void Delete(this IDisclaimerTemplates operations, int id)
            {
                // The removal applies to the draft configuration and takes effect for others only
                // after CommitDraft.
                operations.DeleteAsync(id).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Removes a disclaimer.
            /// </summary>
            /// <remarks>
            /// Removes a disclaimer in the draft configuration.
            /// </remarks>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='id'>
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async System.Threading.Tasks.Task DeleteAsync(this IDisclaimerTemplates operations, int id, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
            {
                (await operations.DeleteWithHttpMessagesAsync(id, null, cancellationToken).ConfigureAwait(false)).Dispose();
            }

            /// <summary>
            /// Adds a new disclaimer.
            /// </summary>
            /// <remarks>
            /// Adds a new disclaimer to the draft configuration.
            /// </remarks>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='disclaimer'>
            /// The disclaimer to add.
            /// </param>
            public static Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models.EntityId Add(this IDisclaimerTemplates operations, Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models.DisclaimerTemplate disclaimer)
            {
                // This is the blocking form of AddAsync and returns the new entry's id once the
                // server has replied.
                return operations.AddAsync(disclaimer).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Adds a new disclaimer.
            /// </summary>
            /// <remarks>
            /// Adds a new disclaimer to the draft configuration.
            /// </remarks>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='disclaimer'>
            /// The disclaimer to add.
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async System.Threading.Tasks.Task<Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models.EntityId> AddAsync(this IDisclaimerTemplates operations, Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models.DisclaimerTemplate disclaimer, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
            {
                // The new entry lands only in the draft configuration. Other administrators do not
                // see it until CommitDraft succeeds for it, and DiscardDraft can drop it.
                using (var _result = await operations.AddWithHttpMessagesAsync(disclaimer, null, cancellationToken).ConfigureAwait(false))
                {
                    // The returned EntityId is the handle for later GetById, Update, Delete,
                    // CommitDraft and DiscardDraft calls, so callers need to keep it.
                    return _result.Body;
                }
            }

            /// <summary>
            /// Save the current settings.
            /// </summary>
            /// <remarks>
            /// Saves the current settings in the draft configuration. No other administrator will see the changes, until <code>CommitDraft</code> is called successfully.
            /// </remarks>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='id'>
            /// </param>
            public static void CommitDraft(this IDisclaimerTemplates operations, int id)
            {
                // Update, Add and Delete change only the draft. This call makes the draft for the
                // given id visible to others, so it must come after those changes, not before.
                operations.CommitDraftAsync(id).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Save the current settings.
            /// </summary>
            /// <remarks>
            /// Saves the current settings in the draft configuration. No other administrator will see the changes, until <code>CommitDraft</code> is called successfully.
            /// </remarks>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='id'>
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async System.Threading.Tasks.Task CommitDraftAsync(this IDisclaimerTemplates operations, int id, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
            {
                (await operations.CommitDraftWithHttpMessagesAsync(id, null, cancellationToken).ConfigureAwait(false)).Dispose();
            }

            /// <summary>
            /// Discards unsaved changes for the specified disclaimer.
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='id'>
            /// </param>
            public static void DiscardDraft(this IDisclaimerTemplates operations, int id)
            {
                // This drops the draft changes for the given id that have not been committed.
                // Committed settings are left as they are.
                operations.DiscardDraftAsync(id).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Discards unsaved changes for the specified disclaimer.
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='id'>
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async System.Threading.Tasks.Task DiscardDraftAsync(this IDisclaimerTemplates operations, int id, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
            {
                (await operations.DiscardDraftWithHttpMessagesAsync(id, null, cancellationToken).ConfigureAwait(false)).Dispose();
            }

            /// <summary>
            /// Creates the default templates.
            /// </summary>
            /// <remarks>
            /// Creates the default templates. If a template with the same name already exist in the draft configuration, no template will be added.
            /// </remarks>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            public static void CreateDefaultTemplates(this IDisclaimerTemplates operations)
            {
                // Templates whose names already exist in the draft are not added, so running this
                // more than once does not create duplicates. The call has no return value, so
                // callers cannot tell from it which templates were added.
                operations.CreateDefaultTemplatesAsync().GetAwaiter().GetResult();
            }

            /// <summary>
            /// Creates the default templates.
            /// </summary>
            /// <remarks>
            /// Creates the default templates. If a template with the same name already exist in the draft configuration, no template will be added.
            /// </remarks>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async System.Threading.Tasks.Task CreateDefaultTemplatesAsync(this IDisclaimerTemplates operations, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
            {
                (await operations.CreateDefaultTemplatesWithHttpMessagesAsync(null, cancellationToken).ConfigureAwait(false)).Dispose();
            }

    }
}
