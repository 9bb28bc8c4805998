using System;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// The credentials used to grant the service accounts their permissions on the database again, for example after
    /// a restore.
    /// </summary>
    [Serializable]
    public class FixPermissionSettings
    {
        /// <summary>
        /// Gets or sets the name of the SQL login with administrative rights, or <see langword="null" /> to use
        /// integrated security.
        /// </summary>
        public string UserName { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the database to fix, or <see langword="null" /> for the configured database.
        /// </summary>
        public string DatabaseName { get; set; }
    }
}
