using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Rest;
using Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models;

namespace Brarebex.EvdaDor.ManagementConsole.EvdaDorServices
{
    /// <summary>
    /// Extension methods for UrlSafeguard.
    /// </summary>
    public static partial class UrlSafeguardExtensions
    {
            /// <summary>
            /// The method is used to change the classification of a certain URL.
            /// </summary>
            /// <remarks>
            /// By calling this method the categorisation for a certain URL can be changed. The method is
            /// typically called after the recipient clicked on a warning page for malicious content which
            /// the URL Safeguard generated but does not agree to. He can report that an URL was wrongfully
            /// detected and the URL Safeguard will then call this method to fix the entry.
            /// </remarks>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='model'>
            /// Data about the reclassification.
            /// </param>
            /// <param name='apiVersion'>
            /// The API version to use.
            /// </param>
        public static object Reclassify(this IUrlSafeguard operations, UrlSafeguardReclassificationModel model, string apiVersion)
        {
            // Blocks the calling thread until the request completes. Calling this on a thread with
            // a single-threaded synchronization context depends on the asynchronous path never
            // resuming on that context.
            return operations.ReclassifyAsync(model, apiVersion).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The method is used to change the classification of a certain URL.
        /// </summary>
        /// <remarks>
        /// By calling this method the categorisation for a certain URL can be changed. The method is
        /// typically called after the recipient clicked on a warning page for malicious content which
        /// the URL Safeguard generated but does not agree to. He can report that an URL was wrongfully
        /// detected and the URL Safeguard will then call this method to fix the entry.
        /// </remarks>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='model'>
        /// Data about the reclassification.
        /// </param>
        /// <param name='apiVersion'>
        /// The API version to use.
        /// </param>
        /// <param name='cancellationToken'>
        /// The cancellation token.
        /// </param>
        public static async System.Threading.Tasks.Task<object> ReclassifyAsync(this IUrlSafeguard operations, UrlSafeguardReclassificationModel model, string apiVersion, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // The response wrapper is disposed as soon as the body is read, so only the
            // deserialized body escapes. Status and headers are not returned to the caller.
            using (var _result = await operations.ReclassifyWithHttpMessagesAsync(model, apiVersion, null, cancellationToken).ConfigureAwait(false))
            {
                // A null request header dictionary is passed above, so no custom headers are sent
                // with this call.
                return _result.Body;
            }
        }

    }
}
