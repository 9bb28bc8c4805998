using System;

namespace Brarebex.EvdaDor.Data
{
    /// <summary>
    /// How a connection to the database server authenticates. With a SQL Server login the
    /// inherited <see cref="Authentication.Username"/> and <see cref="Authentication.Password"/>
    /// are the credentials; with Windows security they are not used.
    /// </summary>
    [Serializable]
    public class DatabaseAuthentication : Authentication
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseAuthentication"/> class.
        /// </summary>
        /// <param name="authenticationType">How the connection authenticates.</param>
        public DatabaseAuthentication(DatabaseAuthenticationType authenticationType)
        {
            AuthenticationType = authenticationType;
        }

        public DatabaseAuthenticationType AuthenticationType { get; set; }
    }
}
