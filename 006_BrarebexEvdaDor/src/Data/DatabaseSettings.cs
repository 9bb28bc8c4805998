/*
 * Plain serializable holder of the database server, the database name and the credentials, with no
 * checks on any value.
 */
using System;

namespace Brarebex.EvdaDor.Data
{
    /// <summary>
    /// Database settings held in memory.
    /// </summary>
    [Serializable]
    public class DatabaseSettings : IDatabaseSettings
    {
        public string ServerName { get; set; }

        public string DatabaseName { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
