namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client
{
    using Models;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Extension methods for UserCustomFields.
    /// </summary>
    public static class UserCustomFieldsExtensions
    {
            /// <summary>
            /// Gets all available custom user fields.
            /// 
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            public static System.Collections.Generic.IList<Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models.IdentifiableCustomUserField> Get(this IUserCustomFields operations)
            {
                // Blocks the calling thread until the request completes. GetAwaiter().GetResult()
                // rethrows the original exception rather than wrapping it in an
                // AggregateException.
                return operations.GetAsync().GetAwaiter().GetResult();
            }

            /// <summary>
            /// Gets all available custom user fields.
            /// 
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async System.Threading.Tasks.Task<System.Collections.Generic.IList<Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models.IdentifiableCustomUserField>> GetAsync(this IUserCustomFields operations, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
            {
                // Passing null for custom headers sends only the default headers. The using block
                // disposes the HTTP response wrapper once the body has been read.
                using (var _result = await operations.GetWithHttpMessagesAsync(null, cancellationToken).ConfigureAwait(false))
                {
                    // The body is a deserialized object, so it stays usable after the response
                    // wrapper is disposed.
                    return _result.Body;
                }
            }

            /// <summary>
            /// Gets a specific custom user field and all of its options.
            /// 
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='id'>
            /// The ID of the custom field.
            /// </param>
            public static Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models.IdentifiableCustomUserField GetById(this IUserCustomFields operations, int id)
            {
                // Synchronous wrapper. Any failure or cancellation surfaces here as the original
                // exception type.
                return operations.GetByIdAsync(id).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Gets a specific custom user field and all of its options.
            /// 
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='id'>
            /// The ID of the custom field.
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async System.Threading.Tasks.Task<Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models.IdentifiableCustomUserField> GetByIdAsync(this IUserCustomFields operations, int id, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
            {
                // The id is passed through unchanged. Whether a zero or negative id is rejected is
                // left to the operations group or the service.
                using (var _result = await operations.GetByIdWithHttpMessagesAsync(id, null, cancellationToken).ConfigureAwait(false))
                {
                    // Only the deserialized field is returned. Status code and headers are dropped
                    // with the disposed response.
                    return _result.Body;
                }
            }

            /// <summary>
            /// Updates a specific custom user field. If the field is already existing in the
            /// provider, only the display name will be updated.
            /// 
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='id'>
            /// The ID of the custom field.
            /// </param>
            /// <param name='field'>
            /// </param>
            public static void Update(this IUserCustomFields operations, int id, Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models.CustomUserField field)
            {
                // Update returns no body, so this wrapper only waits for completion and propagates
                // failures.
                operations.UpdateAsync(id, field).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Updates a specific custom user field. If the field is already existing in the
            /// provider, only the display name will be updated.
            /// 
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='id'>
            /// The ID of the custom field.
            /// </param>
            /// <param name='field'>
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async System.Threading.Tasks.Task UpdateAsync(this IUserCustomFields operations, int id, Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models.CustomUserField field, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
            {
                (await operations.UpdateWithHttpMessagesAsync(id, field, null, cancellationToken).ConfigureAwait(false)).Dispose();
            }

            /// <summary>
            /// Deletes a specific custom user field and all of its settings.
            /// 
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='id'>
            /// The ID of the custom field.
            /// </param>
            public static void Delete(this IUserCustomFields operations, int id)
            {
                // Blocks until the delete completes. A failed request throws here instead of
                // returning a status.
                operations.DeleteAsync(id).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Deletes a specific custom user field and all of its settings.
            /// 
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='id'>
            /// The ID of the custom field.
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async System.Threading.Tasks.Task DeleteAsync(this IUserCustomFields operations, int id, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
            {
                (await operations.DeleteWithHttpMessagesAsync(id, null, cancellationToken).ConfigureAwait(false)).Dispose();
            }

            /// <summary>
            /// Creates a new custom user field.
            /// 
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='field'>
            /// </param>
            public static Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models.EntityId Add(this IUserCustomFields operations, Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models.CustomUserField field)
            {
                // Returns the EntityId whose Id names the new field. Callers need it for later
                // GetById, Update or Delete calls.
                return operations.AddAsync(field).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Creates a new custom user field.
            /// 
            /// </summary>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='field'>
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async System.Threading.Tasks.Task<Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models.EntityId> AddAsync(this IUserCustomFields operations, Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models.CustomUserField field, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
            {
                using (var _result = await operations.AddWithHttpMessagesAsync(field, null, cancellationToken).ConfigureAwait(false))
                {
                    // The body may carry a null Id. EntityId.Id is nullable, so callers must check
                    // it before use.
                    return _result.Body;
                }
            }

            /// <summary>
            /// Creates default custom user fields for the available providers.
            /// 
            /// </summary>
            /// <remarks>
            /// For the Active Directory provider, if a field already exists at the provider,
            /// it will get registered in the EvdaDor configuration.
            /// 
            /// This action will create or reload custom user fields with the following custom
            /// user mapping: 
            /// 
            /// - extensionAttribute1: nsp_PhoneUserType
            /// 
            /// - extensionAttribute2: nsp_ShowLegalDisclaimer
            /// </remarks>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='request'>
            /// </param>
            public static System.Collections.Generic.IList<Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models.IdentifiableCustomUserField> CreateDefaultFields(this IUserCustomFields operations, Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models.DefaultFieldsRequest request)
            {
                // Blocks until the server has created or reloaded the default fields, then returns
                // the resulting list.
                return operations.CreateDefaultFieldsAsync(request).GetAwaiter().GetResult();
            }

            /// <summary>
            /// Creates default custom user fields for the available providers.
            /// 
            /// </summary>
            /// <remarks>
            /// For the Active Directory provider, if a field already exists at the provider,
            /// it will get registered in the EvdaDor configuration.
            /// 
            /// This action will create or reload custom user fields with the following custom
            /// user mapping: 
            /// 
            /// - extensionAttribute1: nsp_PhoneUserType
            /// 
            /// - extensionAttribute2: nsp_ShowLegalDisclaimer
            /// </remarks>
            /// <param name='operations'>
            /// The operations group for this extension method.
            /// </param>
            /// <param name='request'>
            /// </param>
            /// <param name='cancellationToken'>
            /// The cancellation token.
            /// </param>
            public static async System.Threading.Tasks.Task<System.Collections.Generic.IList<Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models.IdentifiableCustomUserField>> CreateDefaultFieldsAsync(this IUserCustomFields operations, Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models.DefaultFieldsRequest request, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
            {
                // Passing null for custom headers keeps the defaults. The response is disposed
                // after the body is taken.
                using (var _result = await operations.CreateDefaultFieldsWithHttpMessagesAsync(request, null, cancellationToken).ConfigureAwait(false))
                {
                    // Holds the fields after creation or reload, including fields that already
                    // existed and were registered again.
                    return _result.Body;
                }
            }
    }
}
