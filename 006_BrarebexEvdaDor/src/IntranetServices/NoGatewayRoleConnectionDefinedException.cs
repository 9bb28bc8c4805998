using System;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// Thrown when an intranet role is asked for data of the gateway roles before any gateway role
    /// connection has been configured.
    /// </summary>
    [Serializable]
    public class NoGatewayRoleConnectionDefinedException : InvalidOperationException
    {
        public NoGatewayRoleConnectionDefinedException()
            : base("No gateway role connection has been defined.")
        {
        }

        public NoGatewayRoleConnectionDefinedException(string message)
            : base(message)
        {
        }
    }
}
