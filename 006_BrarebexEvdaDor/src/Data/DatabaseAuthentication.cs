using System;

namespace Brarebex.EvdaDor.Data
{
    /// <summary>
    /// How a connection to the database server authenticates. Authentication with a SQL Server
    /// login is an <see cref="Authentication"/>, which carries the credentials.
    /// </summary>
    [Serializable]
    public class DatabaseAuthentication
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
