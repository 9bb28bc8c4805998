namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client
{
    using System.Threading;
    using System.Threading.Tasks;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Rest;
    using Models;

    /// <summary>
    /// Extension methods for DisclaimerImages
    /// </summary>
    public static class DisclaimerImagesExtensions
    {
        /// <summary>
        /// Gets information about all configured disclaimer images.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        public static IList<DisclaimerImage> Get(this IDisclaimerImages operations)
        {
            // This blocks the calling thread until the request finishes. It is safe from deadlock
            // only because every awaited call inside GetAsync uses ConfigureAwait(false). Any
            // await added there without it could hang callers that run on a UI or classic ASP.NET
            // context.
            return operations.GetAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Gets information about all configured disclaimer images.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='cancellationToken'>
        /// The cancellation token.
        /// </param>
        public static async Task<IList<DisclaimerImage>> GetAsync(this IDisclaimerImages operations, CancellationToken cancellationToken = default)
        {
            // Passing null sends no custom headers. The using block disposes the HTTP response
            // once Body is read. The body has already been deserialized by the time it is
            // returned, so it stays usable after disposal.
            using (var _result = await operations.GetWithHttpMessagesAsync(null, cancellationToken).ConfigureAwait(false))
            {
                return _result.Body;
            }
        }

        /// <summary>
        /// Gets information about a specific disclaimer image.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='id'>
        /// The id of the disclaimer image to query information about.
        /// </param>
        public static DisclaimerImage GetById(this IDisclaimerImages operations, int id)
        {
            // This is the blocking counterpart of GetByIdAsync, with the same
            // ConfigureAwait(false) dependency as Get.
            return operations.GetByIdAsync(id).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Gets information about a specific disclaimer image.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='id'>
        /// The id of the disclaimer image to query information about.
        /// </param>
        /// <param name='cancellationToken'>
        /// The cancellation token.
        /// </param>
        public static async Task<DisclaimerImage> GetByIdAsync(this IDisclaimerImages operations, int id, CancellationToken cancellationToken = default)
        {
            // The id is forwarded as is. Zero or negative values are not rejected here, and the
            // service decides how to answer them.
            using (var _result = await operations.GetByIdWithHttpMessagesAsync(id, null, cancellationToken).ConfigureAwait(false))
            {
                return _result.Body;
            }
        }

        /// <summary>
        /// Changes the name of the disclaimer image identified by [id]
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='id'>
        /// The id of the disclaimer image to edit.
        /// </param>
        /// <param name='imageName'>
        /// The new name of the disclaimer image.
        /// </param>
        public static DisclaimerImage Update(this IDisclaimerImages operations, int id, DisclaimerImageName imageName)
        {
            // This is the blocking counterpart of UpdateAsync, so it carries the same deadlock
            // caveat as Get.
            return operations.UpdateAsync(id, imageName).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Changes the name of the disclaimer image identified by [id]
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='id'>
        /// The id of the disclaimer image to edit.
        /// </param>
        /// <param name='imageName'>
        /// The new name of the disclaimer image.
        /// </param>
        /// <param name='cancellationToken'>
        /// The cancellation token.
        /// </param>
        public static async Task<DisclaimerImage> UpdateAsync(this IDisclaimerImages operations, int id, DisclaimerImageName imageName, CancellationToken cancellationToken = default)
        {
            // imageName is passed through unchecked. Any validation of it happens inside
            // UpdateWithHttpMessagesAsync.
            using (var _result = await operations.UpdateWithHttpMessagesAsync(id, imageName, null, cancellationToken).ConfigureAwait(false))
            {
                return _result.Body;
            }
        }

        /// <summary>
        /// Deletes the disclaimer image identified by [id] from EvdaDor.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='id'>
        /// The id of the disclaimer image to delete.
        /// </param>
        public static object Delete(this IDisclaimerImages operations, int id)
        {
            // The return type is object because the service reply carries no fixed model. Callers
            // should not rely on its shape, and it may be null.
            return operations.DeleteAsync(id).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Deletes the disclaimer image identified by [id] from EvdaDor.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='id'>
        /// The id of the disclaimer image to delete.
        /// </param>
        /// <param name='cancellationToken'>
        /// The cancellation token.
        /// </param>
        public static async Task<object> DeleteAsync(this IDisclaimerImages operations, int id, CancellationToken cancellationToken = default)
        {
            // The response wrapper is disposed after Body is taken, matching the other operations.
            // Errors surface as exceptions from DeleteWithHttpMessagesAsync rather than through
            // the returned value.
            using (var _result = await operations.DeleteWithHttpMessagesAsync(id, null, cancellationToken).ConfigureAwait(false))
            {
                return _result.Body;
            }
        }

        /// <summary>
        /// Imports a given image into the EvdaDor Server.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='content'>
        /// The the &gt;multipart/form-data&lt; content containing the file stream
        /// and its name.
        /// </param>
        public static DisclaimerImage Add(this IDisclaimerImages operations, System.IO.Stream content)
        {
            // The stream is handed straight to the upload and is not disposed here, so the caller
            // still owns it. Its position should be where the image data begins.
            return operations.AddAsync(content).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Imports a given image into the EvdaDor Server.
        /// </summary>
        /// <param name='operations'>
        /// The operations group for this extension method.
        /// </param>
        /// <param name='content'>
        /// The the &gt;multipart/form-data&lt; content containing the file stream
        /// and its name.
        /// </param>
        /// <param name='cancellationToken'>
        /// The cancellation token.
        /// </param>
        public static async Task<DisclaimerImage> AddAsync(this IDisclaimerImages operations, System.IO.Stream content, CancellationToken cancellationToken = default)
        {
            // Only the deserialized image description is returned. Status code and headers are
            // lost with the disposed response, so callers that need them should call
            // AddWithHttpMessagesAsync directly.
            using (var _result = await operations.AddWithHttpMessagesAsync(content, null, cancellationToken).ConfigureAwait(false))
            {
                return _result.Body;
            }
        }
    }
}
