using System;
using System.Security.Principal;
using System.ServiceModel;

using InfiniTec.Diagnostics;

using JetBrains.Annotations;

namespace Brarebex.ServiceModel.Server
{
    /// <summary>
    /// Grants a call to a service when a callback accepts the caller's identity and the kind of
    /// credential it was authenticated with.
    /// </summary>
    public sealed class CallbackAuthorizationManager : ServiceAuthorizationManager
    {
        /// <summary>
        /// Shared by all instances. While it is null, refusals are not traced but still enforced.
        /// </summary>
        private static Trace _Trace;

        private readonly Func<MessageCredentialType, IIdentity, bool> _AuthorizationCallback;

        public CallbackAuthorizationManager([NotNull] Func<MessageCredentialType, IIdentity, bool> authorizationCallback)
        {
            _AuthorizationCallback = authorizationCallback ?? throw new ArgumentNullException(nameof(authorizationCallback));
        }

        /// <summary>
        /// Sets the trace that refused calls are written to.
        /// </summary>
        public static void Initialize(Trace trace)
        {
            _Trace = trace;
        }

        protected override bool CheckAccessCore(OperationContext operationContext)
        {
            IIdentity identity = operationContext.ServiceSecurityContext?.PrimaryIdentity;
            if (identity == null)
            {
                _Trace?.Warning("A call to {0} without a security context was refused.", operationContext.IncomingMessageHeaders.Action);
                return false;
            }

            bool isAuthorized = _AuthorizationCallback(GetCredentialType(identity), identity);
            if (!isAuthorized)
            {
                _Trace?.Warning("A call to {0} by {1} was refused.", operationContext.IncomingMessageHeaders.Action, identity.Name);
            }

            return isAuthorized;
        }

        /// <summary>
        /// Gets the kind of credential from the identity WCF built for it: a Windows account, a
        /// certificate (authentication type X509), a user name, or none for an anonymous caller.
        /// </summary>
        private static MessageCredentialType GetCredentialType(IIdentity identity)
        {
            if (!identity.IsAuthenticated)
            {
                return MessageCredentialType.None;
            }

            if (identity is WindowsIdentity)
            {
                return MessageCredentialType.Windows;
            }

            return string.Equals(identity.AuthenticationType, "X509", StringComparison.OrdinalIgnoreCase)
                       ? MessageCredentialType.Certificate
                       : MessageCredentialType.UserName;
        }
    }
}
