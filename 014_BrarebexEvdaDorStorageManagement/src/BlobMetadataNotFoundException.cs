/*
 * Exception type whose only constructor requires both a message and the underlying causing
 * exception.
 */
using System;

namespace Brarebex.EvdaDor.StorageManagement
{
    public class BlobMetadataNotFoundException : Exception
    {
        public BlobMetadataNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
