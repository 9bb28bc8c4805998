using System;

namespace Brarebex.EvdaDor.Data
{
    /// <summary>
    /// Credentials of a user name and a password, for example of a SQL Server login or a Windows
    /// account.
    /// </summary>
    [Serializable]
    public class Authentication
    {
        public string Username { get; set; }

        public string Password { get; set; }
    }
}
