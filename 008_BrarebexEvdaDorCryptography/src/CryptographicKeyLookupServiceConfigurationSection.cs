/*
 * Configuration section for key lookup that exposes public LDAP directory connections and open
 * keys settings, reached through an IConfigurationManager under one fixed section name.
 */
using System;
using System.Configuration;
using Brarebex.Configuration;
using Brarebex.EvdaDor.Security.PublicKeyLookup;


namespace Brarebex.EvdaDor.Cryptography
{
    public sealed class CryptographicKeyLookupServiceConfigurationSection : ConfigurationSection
    {
        private const string ConfigurationSectionName = "brarebex.evdador.cryptography.cryptographickeylookup";
        
        [ConfigurationProperty("publicLdapDirectoryConnections")]
        public PublicLdapDirectoryConnectionConfigurationElementCollection PublicLdapDirectoryConnections => (PublicLdapDirectoryConnectionConfigurationElementCollection)base["publicLdapDirectoryConnections"];

        [ConfigurationProperty("openKeys")]
        public OpenKeysConfigurationElement OpenKeys => (OpenKeysConfigurationElement)base["openKeys"];

        /// <summary>
        /// Open reads the section stored under ConfigurationSectionName, while Create builds a new
        /// empty section and registers it under that same name.
        /// </summary>
        public static CryptographicKeyLookupServiceConfigurationSection Open(IConfigurationManager configurationManager)
        {
            if (configurationManager == null)
            {
                throw new ArgumentNullException(nameof(configurationManager));
            }

            return configurationManager.GetSection<CryptographicKeyLookupServiceConfigurationSection>(ConfigurationSectionName);
        }

        public static CryptographicKeyLookupServiceConfigurationSection Create(IConfigurationManager configurationManager)
        {
            if (configurationManager == null)
            {
                throw new ArgumentNullException(nameof(configurationManager));
            }

            var section = new CryptographicKeyLookupServiceConfigurationSection();
            // The new section is returned after registration so the caller can fill in its
            // settings.
            configurationManager.CreateSection(ConfigurationSectionName, section);
            return section;
        }
    }
}
