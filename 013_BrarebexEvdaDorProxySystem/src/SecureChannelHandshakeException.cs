using System;
using System.Net;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.ProxySystem
{
    /// <inheritdoc />
    [PublicAPI, Serializable]
    public sealed class SecureChannelHandshakeException : SmtpConnectionException
    {
        /// <inheritdoc />
        public SecureChannelHandshakeException(IPEndPoint endPoint, string message, Exception innerException)
            : base(endPoint, ConnectionSecurityDescription.Unsecure, message, innerException)
        {
        }

        /// <inheritdoc />
        public SecureChannelHandshakeException(IPEndPoint endPoint, string message) : base(
            endPoint,
            ConnectionSecurityDescription.Unsecure,
            message)
        {
        }

        /// <inheritdoc />
        private SecureChannelHandshakeException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
