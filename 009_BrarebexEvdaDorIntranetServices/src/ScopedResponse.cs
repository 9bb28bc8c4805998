using System.Collections.Generic;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// Represents the combined results of a request that was executed by one or more remote gateway roles.
    /// </summary>
    /// <typeparam name="T">The type of a single result.</typeparam>
    public class ScopedResponse<T>
    {
        /// <summary>
        /// Gets or sets the results, each with the gateway role that generated it.
        /// </summary>
        public IList<ScopedResponseEntry<T>> Entries { get; set; } = new List<ScopedResponseEntry<T>>();

        /// <summary>
        /// Gets or sets the errors of the gateway roles that could not execute the request.
        /// </summary>
        public IList<ScopedResponseEntry<ExceptionDescription>> Errors { get; set; } = new List<ScopedResponseEntry<ExceptionDescription>>();
    }
}
