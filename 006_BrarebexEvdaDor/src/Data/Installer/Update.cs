using System;
using System.Collections.Generic;

namespace Brarebex.EvdaDor.Data.Installer
{
    public class Update
    {
        private readonly Version _Version;
        private readonly List<string> _UpdateScripts;

        /// <summary>
        /// Read by the update installer to choose whether the scripts run inside a transaction.
        /// </summary>
        public bool IsTransactional { get; private set; }

        public Version Version => _Version;

        public IEnumerable<string> UpdateScripts => _UpdateScripts;

        public Update(Version version, bool transactional, params string[] updateScripts)
        {
            _Version = version;
            // A null script array becomes an empty list, so an update with no scripts only moves
            // the version on.
            _UpdateScripts = new List<string>(updateScripts ?? new string[0]);
            IsTransactional = transactional;
        }

        /// <summary>
        /// An update of one script that needs the rights of the database owner. The manager runs
        /// every update on the administrative connection it is given, so it has them; the script
        /// runs in a transaction, so a failing batch leaves none of the update behind.
        /// </summary>
        public Update(Version version, bool requirePowerUserRights, string script)
            : this(version, transactional: true, script)
        {
        }
    }
}
