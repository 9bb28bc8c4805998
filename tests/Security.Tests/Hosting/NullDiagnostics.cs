using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Brarebex.EvdaDor.Diagnostics;

namespace Security.Tests.Hosting
{
    /// <summary>
    /// A diagnostics service that takes every call and does nothing, for the services that register their trace with one.
    /// </summary>
    internal sealed class NullDiagnostics : RealProxy
    {
        private NullDiagnostics() : base(typeof(IDiagnosticsService))
        {
        }

        public static IDiagnosticsService Create() => (IDiagnosticsService)new NullDiagnostics().GetTransparentProxy();

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
        }
    }
}
