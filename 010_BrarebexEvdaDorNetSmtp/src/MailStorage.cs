using System.IO;
using InfiniTec.IO;
using JetBrains.Annotations;
using Brarebex.EvdaDor.Infrastructure.IO;
using Brarebex.Collections.Generic;

namespace Brarebex.EvdaDor.Net.Smtp
{
    /// <summary>
    /// Serves as an abstraction for mail storage.
    /// </summary>
    public abstract class MailStorage
    {
        /// <summary>
        /// Gets the configured mail storage.
        /// </summary>
        public static MailStorage Current => _Current;

        /// <summary>
        /// A single shared instance for the whole process. Every caller of Current gets
        /// memory-backed streams.
        /// </summary>
        private static readonly MailStorage _Current = new MemoryMailStorage();

        /// <summary>
        /// Gets a stream used to store mails.
        /// </summary>
        /// <param name="estimatedSize">An optional estimated size of the mail.</param>
        public abstract ClonableStream GetStorageStream(long? estimatedSize = null);

        /// <summary>
        /// Creates a clone of the provided stream.
        /// </summary>
        /// <param name="clonableStream">The stream that should be clone.</param>
        public abstract ClonableStream CreateClonedStream(Stream clonableStream);
    }
}
