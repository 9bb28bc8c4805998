/*
 * Gives typed access to the configuration section portal.code.fileManagement, which holds a
 * personalizedLinks element with an areRequired flag. Open reads the existing section from the
 * given configuration manager, and Create registers a new empty section under the same name. Both
 * reject a null manager.
 */
using Brarebex.Configuration;

using System;
using System.Configuration;

namespace Portal.Code
{
    public class FileManagementConfigurationSection : ConfigurationSection
    {
        private const string ConfigurationSectionName = "portal.code.fileManagement";

        /// <summary>
        /// When the element is missing from the configuration, AreRequired falls back to its
        /// default of false.
        /// </summary>
        [ConfigurationProperty("personalizedLinks")]
        public PersonalizedLinksConfigurationElement PersonalizedLinks
        {
            get
            {
                return (PersonalizedLinksConfigurationElement)base["personalizedLinks"];
            }
        }

        public static FileManagementConfigurationSection Open(IConfigurationManager configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            return configuration.GetSection<FileManagementConfigurationSection>(ConfigurationSectionName);
        }

        /// <summary>
        /// The returned instance is the one registered, so changes made to it apply to the new
        /// section.
        /// </summary>
        public static FileManagementConfigurationSection Create(IConfigurationManager configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            FileManagementConfigurationSection section = new FileManagementConfigurationSection();
            configuration.CreateSection(ConfigurationSectionName, section);

            return section;
        }
    }

    public sealed class PersonalizedLinksConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("areRequired", DefaultValue = false)]
        public bool AreRequired
        {
            get
            {
                return (bool)base["areRequired"];
            }

            set
            {
                base["areRequired"] = value;
            }
        }
    }
}
