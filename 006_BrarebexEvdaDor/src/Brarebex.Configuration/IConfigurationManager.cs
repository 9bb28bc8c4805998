using System.Configuration;

namespace Brarebex.Configuration
{
    /// <summary>
    /// Gives access to the configuration sections of the application configuration.
    /// </summary>
    public interface IConfigurationManager
    {
        /// <summary>
        /// Gets the section stored under the given name, or null if there is none.
        /// </summary>
        /// <typeparam name="T">The type of the section.</typeparam>
        /// <param name="sectionName">The name of the section, for example "brarebex.evdador.proxyconfiguration".</param>
        T GetSection<T>(string sectionName) where T : ConfigurationSection;

        /// <summary>
        /// Adds the given section to the configuration under the given name.
        /// </summary>
        /// <param name="sectionName">The name of the section.</param>
        /// <param name="section">The section, holding the values to store.</param>
        void CreateSection(string sectionName, ConfigurationSection section);
    }
}
