using System;
using System.IO;
using InfiniTec.IO;
using Brarebex.EvdaDor.Infrastructure.IO;
using Brarebex.Collections.Generic;

namespace Brarebex.EvdaDor.Net.Smtp
{
    /// <summary>
    /// Uses memory streams as mail storage.
    /// </summary>
    internal sealed class MemoryMailStorage : MailStorage
    {
        private const int DefaultCapacity = 8192;

        /// <summary>
        /// Gets a stream used to store mails.
        /// </summary>
        /// <param name="estimatedSize">An optional estimated size of the mail.</param>
        public override ClonableStream GetStorageStream(long? estimatedSize = null)
        {
            // A null size uses 8192 bytes. The cast to int truncates sizes above int.MaxValue,
            // which can turn them negative.
            return new ClonableHybridMemoryStream((int)(estimatedSize ?? DefaultCapacity));
        }

        /// <summary>
        /// Creates a clone of the provided stream.
        /// </summary>
        /// <param name="stream">The stream that should be clone.</param>
        public override ClonableStream CreateClonedStream(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // Only streams that are already ClonableStream can be cloned. Any other stream throws
            // ArgumentException.
            if (!(stream is ClonableStream clonableStream))
            {
                throw new ArgumentException("The provided stream cannot be cloned.", nameof(stream));
            }

            return (ClonableStream)clonableStream.Clone();
        }
    }
}
