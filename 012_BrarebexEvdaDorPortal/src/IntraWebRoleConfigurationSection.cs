using System;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Xml;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.Portal
{
    /// <summary>
    /// A configuration section that stores the configuration of the web roles.
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedMember.Global", Justification = "Used in the configuration files")]
    public class IntraWebRoleConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// The name of the section in the configuration file.
        /// </summary>
        private const string ConfigurationSectionName = "portal.code.intrawebroleconfiguration";

        /// <summary>
        /// The configured web roles.
        /// </summary>
        [ConfigurationProperty("roles")]
        public IntraWebRoleConfigurationRoleConfigurationElementCollection Roles
        {
            // ReSharper disable once PossibleNullReferenceException
            get => (IntraWebRoleConfigurationRoleConfigurationElementCollection)base["roles"];
        }
        
        /// <summary>
        /// Initializes an instance of the <see cref="IntraWebRoleConfigurationSection" /> class from the configuration file.
        /// </summary>
        /// <param name="configurationManager">The configuration manager to use to open the configuration.</param>
        public static IntraWebRoleConfigurationSection Open(IConfigurationManager configurationManager)
        {
            if (configurationManager == null)
            {
                throw new ArgumentNullException(nameof(configurationManager));
            }

            // The section name has to match the name registered in the configuration file, or the
            // section is not found.
            return configurationManager.GetSection<IntraWebRoleConfigurationSection>(ConfigurationSectionName);
        }
        
        /// <summary>
        /// Creates a new instance of the <see cref="IntraWebRoleConfigurationSection" /> class and saves it in the configuration file.
        /// </summary>
        /// <param name="configurationManager">The configuration manager to use to create assign the section to.</param>
        public static IntraWebRoleConfigurationSection Create(IConfigurationManager configurationManager)
        {
            if (configurationManager == null)
            {
                throw new ArgumentNullException(nameof(configurationManager));
            }

            var section = new IntraWebRoleConfigurationSection();
            // The section is registered with the configuration manager under the same name that
            // Open reads.
            configurationManager.CreateSection(ConfigurationSectionName, section);

            return section;
        }

        /// <summary>
        /// Gets the value indicating whether an unknown XML element encountered during deserialization should be ignored.
        /// </summary>
        /// <param name="elementName">The name of the unrecognized XML element.</param>
        /// <param name="reader">The input stream from which the configuration data is being read.</param>
        /// <returns>
        /// true when an unknown element is encountered while deserializing; otherwise, false.
        /// </returns>
        protected override bool OnDeserializeUnrecognizedElement(string elementName, XmlReader reader)
        {
            // An "authentication" child element is accepted and skipped during deserialization, so
            // files that contain it still load; any other unknown element goes to the base
            // handling.
            if (elementName == "authentication")
            {
                return true;
            }
            return base.OnDeserializeUnrecognizedElement(elementName, reader);
        }
    }
}
