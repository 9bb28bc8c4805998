using System;
using System.Configuration;
using Brarebex.Configuration;
using Brarebex.EvdaDor.Data;

namespace Security.Tests
{
    /// <summary>
    /// The product's configuration manager over a configuration file the test writes.
    /// </summary>
    internal sealed class MappedConfigurationManager : IConfigurationManager
    {
        public System.Configuration.Configuration Configuration;

        public T GetSection<T>(string sectionName) where T : ConfigurationSection => (T)Configuration.GetSection(sectionName);

        public void CreateSection(string sectionName, ConfigurationSection section) => Configuration.Sections.Add(sectionName, section);
    }

    /// <summary>
    /// A database monitor that has not checked the connection yet; the roles' own monitors (016, 017) are not built.
    /// </summary>
    internal sealed class UncheckedDatabaseMonitor : IDatabaseMonitor
    {
        public bool? IsConnectionOk => null;

        public event EventHandler ConnectionRestored { add { } remove { } }

        public void Initialize(string tableNameToQuery) { }

        public void ReportBrokenConnection(Exception ex) { }
    }
}
