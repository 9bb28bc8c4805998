using System.Configuration;

namespace Brarebex.Configuration
{
    /// <summary>
    /// Reads and writes the connection strings of the configuration an <see cref="IConfigurationManager"/> gives access to.
    /// </summary>
    public static class ConfigurationManagerExtension
    {
        private const string ConnectionStringsSectionName = "connectionStrings";

        /// <summary>
        /// Gets the connection string of the given name, or <see langword="null" /> if there is none.
        /// </summary>
        public static string GetConnectionString(this IConfigurationManager configurationManager, string name)
        {
            return configurationManager.GetSection<ConnectionStringsSection>(ConnectionStringsSectionName)?.ConnectionStrings[name]?.ConnectionString;
        }

        /// <summary>
        /// Sets the connection string of the given name, adding it if there is none. It is stored
        /// when the configuration manager stores its sections.
        /// </summary>
        public static void SetConnectionString(this IConfigurationManager configurationManager, string name, string value)
        {
            ConnectionStringsSection section = configurationManager.GetSection<ConnectionStringsSection>(ConnectionStringsSectionName);
            ConnectionStringSettings setting = section.ConnectionStrings[name];
            if (setting == null)
            {
                section.ConnectionStrings.Add(new ConnectionStringSettings(name, value));
            }
            else
            {
                setting.ConnectionString = value;
            }
        }
    }
}
