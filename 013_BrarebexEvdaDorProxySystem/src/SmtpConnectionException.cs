/*
 * Exception for a failed SMTP connection that carries the remote endpoint and the security state
 * of the connection. Subclasses such as the conversation exception build on it: they extend
 * serialization by calling this GetObjectData and the protected serialization constructor in turn.
 * When no message is given, the text is formatted from a resource string with the endpoint's
 * address and port.
 */
using System;
using System.Net;
using System.Runtime.Serialization;

using JetBrains.Annotations;

using Brarebex.Collections.Generic;
using Brarebex.EvdaDor.ProxySystem.Properties;

namespace Brarebex.EvdaDor.ProxySystem
{
    [Serializable]
    public class SmtpConnectionException : Exception
    {
        [NotNull]
        public IPEndPoint EndPoint { get; }

        public ConnectionSecurityDescription ConnectionSecurity { get; }

        public override void GetObjectData([NotNull] SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("EndPoint", EndPoint);
            info.AddValue("ConnectionSecurity", ConnectionSecurity);
        }

        public SmtpConnectionException([NotNull] IPEndPoint endPoint, ConnectionSecurityDescription connectionSecurity) :
            base(string.Format(Resources.DefaultSmtpConnectionExceptionText, endPoint.Address, endPoint.Port))
        {
            if (endPoint == null)
                throw new ArgumentNullException(nameof(endPoint));

            EndPoint = endPoint;
            ConnectionSecurity = connectionSecurity;
        }

        public SmtpConnectionException(IPEndPoint endPoint, ConnectionSecurityDescription connectionSecurity, string message)
            : base(message)
        {
            EndPoint = endPoint;
            ConnectionSecurity = connectionSecurity;
        }

        public SmtpConnectionException(IPEndPoint endPoint, ConnectionSecurityDescription connectionSecurity, string message, Exception innerException) :
            base(message, innerException)
        {
            EndPoint = endPoint;
            ConnectionSecurity = connectionSecurity;
        }

        protected SmtpConnectionException([NotNull] SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // ConnectionSecurity is read with Unsecure as its default value, while EndPoint is
            // read without a default.
            ConnectionSecurity = info.GetValueOrDefault("ConnectionSecurity", ConnectionSecurityDescription.Unsecure);
            EndPoint = (IPEndPoint) info.GetValue("EndPoint", typeof(IPEndPoint));
        }
    }
}
