using System;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// A connection to a gateway role.
    /// </summary>
    [Serializable]
    public class ServiceRoleConnection : RoleConnection
    {
        /// <summary>
        /// Gets or sets the host name the gateway role uses in SMTP.
        /// </summary>
        public string SmtpHostName { get; set; }
    }
}
