namespace Brarebex.ServiceModel.Server
{
    /// <summary>
    /// The resources of the mail gateway that a claim grants access to.
    /// </summary>
    public static class WellKnownIdentityResources
    {
        private const string Prefix = "http://brarebex.de/mailgateway/identity/resources/";

        public const string Configuration = Prefix + "configuration";

        public const string Environment = Prefix + "environment";

        public const string LocalDeliveryConfiguration = Prefix + "localdeliveryconfiguration";
    }
}
