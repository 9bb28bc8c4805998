namespace Brarebex.ServiceModel.Server
{
    /// <summary>
    /// The claim types that grant an action on a resource of the mail gateway.
    /// </summary>
    public static class WellKnownIdentityClaimTypes
    {
        private const string Prefix = "http://brarebex.de/mailgateway/identity/claims/";

        public const string Read = Prefix + "read";

        public const string Manage = Prefix + "manage";
    }
}
