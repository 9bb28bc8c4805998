using System.Collections.Generic;

namespace Brarebex.EvdaDor.IntranetServices
{
    /// <summary>
    /// Base class for all configurations that import users from some sort of LDAP Directory (AD / LDS / OpenDj)
    /// </summary>
    /// <typeparam name="T">A type that derives from <see cref="LdapDirectoryConnection"/> that the implementation of this specific type uses.</typeparam>
    [System.Serializable]
    public abstract class LdapDirectoryUserImportConfiguration<T> : UserImportConfiguration where T : LdapDirectoryConnection
    {
        /// <summary>
        /// Both lists start empty, so a new configuration has no null collections. The setters
        /// accept null, and the getters then return it.
        /// </summary>
        private IList<GroupConfiguration> _groupSettings = new List<GroupConfiguration>();

        private IList<CustomFieldMapping> _customFields = new List<CustomFieldMapping>();

        protected LdapDirectoryUserImportConfiguration()
        {
        }

        public string SearchRoot { get; set; }

        /// <summary>
        /// Connection starts as null until it is assigned.
        /// </summary>
        public T Connection { get; set; }

        /// <summary>
        /// Gets or sets filter constraints.
        /// </summary>
        public string Constraints { get; set; }

        public IList<GroupConfiguration> GroupSettings
        {
            get { return _groupSettings; }

            set { _groupSettings = value; }
        }

        public IList<CustomFieldMapping> CustomFields
        {
            get { return _customFields; }

            set { _customFields = value; }
        }
    }
}
