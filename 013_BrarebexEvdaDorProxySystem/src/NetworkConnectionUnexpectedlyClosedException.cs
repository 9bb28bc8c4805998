/*
 * Exception type that carries the remote endpoint and, when known, the last request of a
 * connection that closed unexpectedly. Both values are optional. They survive serialization under
 * the keys EndPoint and LastRequest: GetObjectData writes them and the private serialization
 * constructor reads them back.
 */
using System;
using System.Net;
using System.Runtime.Serialization;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.ProxySystem
{
    [Serializable]
    public sealed class NetworkConnectionUnexpectedlyClosedException : Exception
    {
        [CanBeNull]
        public string LastRequest { get; }
        [CanBeNull]
        public IPEndPoint EndPoint { get; }

        public override void GetObjectData([NotNull] SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("EndPoint", EndPoint);
            info.AddValue("LastRequest", LastRequest);
        }

        public NetworkConnectionUnexpectedlyClosedException()
        {
        }

        /// <summary>
        /// This overload leaves LastRequest null.
        /// </summary>
        public NetworkConnectionUnexpectedlyClosedException(IPEndPoint endPoint, string message) : base(message)
        {
            EndPoint = endPoint;
        }

        public NetworkConnectionUnexpectedlyClosedException(IPEndPoint endPoint, string lastRequest, string message, Exception innerException)
            : base(message, innerException)
        {
            LastRequest = lastRequest;
            EndPoint = endPoint;
        }

        private NetworkConnectionUnexpectedlyClosedException([NotNull] SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The endpoint is stored as an object, so it needs GetValue with its type and a cast.
            // The keys must match those written in GetObjectData.
            EndPoint = (IPEndPoint)info.GetValue("EndPoint", typeof(IPEndPoint));
            LastRequest = info.GetString("LastRequest");
        }
    }
}
