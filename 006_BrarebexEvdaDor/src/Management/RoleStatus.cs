using System;

namespace Brarebex.EvdaDor.Management
{
    /// <summary>
    /// The state of a gateway role.
    /// </summary>
    [Serializable]
    public class RoleStatus
    {
        /// <summary>
        /// Gets or sets the name of the connection to the gateway role.
        /// </summary>
        public string ConnectionName { get; set; }

        public string MachineName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the services of the gateway role are running.
        /// </summary>
        public bool IsRunning { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the gateway role can be reached.
        /// </summary>
        public bool IsReachable { get; set; }

        public string Version { get; set; }
    }
}
