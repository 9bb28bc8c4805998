using System.Collections.Generic;
using System.Linq;

namespace Brarebex.EvdaDor.Data.Installer
{
    /// <summary>
    /// The shape of a manager for one role that names its role, updates and version property by
    /// overriding <see cref="Role"/>, <see cref="GetUpdates"/> and <see cref="VersionPropertyName"/>.
    /// </summary>
    public partial class DatabaseManager
    {
        /// <summary>
        /// Takes the role and the updates from the overrides. They are read before the subclass's
        /// own constructor runs, so they must not depend on its fields.
        /// </summary>
        protected DatabaseManager()
            : this(EvdaDorRoles.None)
        {
            _Roles = Role;
            _Updates.AddRange(GetUpdates());
        }

        /// <summary>
        /// The roles whose service accounts are granted access to the database.
        /// </summary>
        protected virtual EvdaDorRoles Role => _Roles;

        /// <summary>
        /// The updates of a subclass, in ascending version order; they go into <see cref="Updates"/>.
        /// </summary>
        protected virtual IEnumerable<Update> GetUpdates() => Enumerable.Empty<Update>();
    }
}
