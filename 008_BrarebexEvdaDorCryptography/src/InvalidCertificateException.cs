/*
 * Certificate validation exception that keeps the chain status values. It writes them into the
 * serialization data and reads them back, so they survive crossing a process or domain boundary.
 * ChainStatus is never null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;

using Brarebex.Collections.Generic;

namespace Brarebex.EvdaDor.Cryptography
{
    /// <summary>
    /// Thrown when a certificate fails validation; carries the chain status values that caused it.
    /// </summary>
    [Serializable]
    public class InvalidCertificateException : Exception
    {
        public IReadOnlyList<X509ChainStatusFlags> ChainStatus { get; }

        public InvalidCertificateException(IEnumerable<X509ChainStatusFlags> chainStatus, string message)
            : base(message)
        {
            // A null sequence becomes an empty array. Otherwise the values are copied into a new
            // array.
            ChainStatus = chainStatus?.ToArray() ?? new X509ChainStatusFlags[0];
        }

        protected InvalidCertificateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads the value stored by GetObjectData, with an empty array given as the default.
            ChainStatus = info.GetValueOrDefault(nameof(ChainStatus), new X509ChainStatusFlags[0]);
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The base data is written first. The status values are then saved as an array under
            // the property name that the deserializing constructor reads.
            info.AddValue(nameof(ChainStatus), ChainStatus.ToArray());
        }
    }
}
