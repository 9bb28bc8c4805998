/*
 * Exception for a failed BITS download job; it keeps the job and its error object and builds the
 * message from them, naming the first file of the job when no error is given.
 */
using System;
using System.Linq;

using JetBrains.Annotations;

using SharpBits.Base;

namespace Brarebex.EvdaDor.Portal.FileSynchronization
{
    internal class BitsException : Exception
    {
        public BitsJob Job { get; }

        public BitsError Error { get; }

        public BitsException([NotNull] BitsJob job, [CanBeNull] BitsError error) : base(CreateMessage(job, error))
        {
            Job = job;
            Error = error;
        }

        /// <summary>
        /// Runs before the base constructor, so this is where a null job is rejected; a null or
        /// empty Files list gives "unknown" as the file name.
        /// </summary>
        private static string CreateMessage([NotNull] BitsJob job, [CanBeNull] BitsError error)
        {
            if (job == null)
            {
                throw new ArgumentNullException(nameof(job));
            }

            if (error == null)
            {
                return $@"An attempt to download {job.Files?.FirstOrDefault()?.RemoteName ?? "unknown"} failed unexpectedly. An unknown error occured.";
            }

            return $@"An attempt to download {error.File.RemoteName} failed unexpectedly. Error: {error.ErrorCode} - {error.Description}";
        }
    }
}
