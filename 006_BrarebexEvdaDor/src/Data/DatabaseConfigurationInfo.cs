using System;

namespace Brarebex.EvdaDor.Data
{
    /// <summary>
    /// The settings used to connect to a database on a SQL server. A <see langword="null" /> <see cref="Username" />
    /// selects integrated security.
    /// </summary>
    [Serializable]
    public class DatabaseConfigurationInfo
    {
        public string ServerName { get; set; }

        /// <summary>
        /// Gets or sets the name of the SQL server instance, or <see langword="null" /> for the default instance.
        /// </summary>
        public string InstanceName { get; set; }

        public string DatabaseName { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }
    }
}
