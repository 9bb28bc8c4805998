using System;

namespace Brarebex.EvdaDor.Data
{
    /// <summary>
    /// Credentials of a user name and a password, for example of a SQL Server login.
    /// </summary>
    [Serializable]
    public class Authentication : DatabaseAuthentication
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Authentication"/> class.
        /// </summary>
        public Authentication() : base(DatabaseAuthenticationType.SqlServer)
        {
        }

        public string Username { get; set; }

        public string Password { get; set; }
    }
}
