namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Class for setting and getting the name of a gateway role.
    /// </summary>
    public class GatewayRoleNameConfiguration
    {
        /// <summary>
        /// Gets or sets the hostname of the smtp-server for one gateway.<br />
        /// Has to be unique.
        /// </summary>
        public string SmtpHostName { get; set; }

        /// <summary>
        /// Gets or sets the name of the smtp gateway.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the unique id of a smtp gateway.<br />
        /// This value can't be modified after a gateway is created.
        /// </summary>
        public string Id { get; set; }
    }
}
