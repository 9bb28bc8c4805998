using System.ComponentModel;
using System.Configuration;
using Brarebex.Configuration;

namespace Brarebex.EvdaDor.IntranetServices
{

    /// <summary>
    /// Represents a connection that is able to talk to LDAP directories.
    /// </summary>
    public abstract class LdapDirectoryConnectionConfigurationElement : ConfigurationElement
    {
        protected LdapDirectoryConnectionConfigurationElement()
        {
        }

        /// <summary>
        /// Gets the store id.
        /// </summary>
        public abstract string StoreId { get; }

        /// <summary>
        /// Gets or Sets the server to connect to.
        /// </summary>
        [ConfigurationProperty("server")]
        public string Server
        {
            get { return (string)this["server"]; }
            set { this["server"] = value; }
        }

        /// <summary>
        /// Gets or sets the used user name.
        /// </summary>
        [ConfigurationProperty("userName")]
        public string UserName
        {
            get { return (string)this["userName"]; }
            set { this["userName"] = value; }
        }

        /// <summary>
        /// Gets or sets the used password.
        /// </summary>
        [ConfigurationProperty("password")]
        [TypeConverter(typeof(DpapiProtectedStringConverter))]
        public string Password
        {
            // The password attribute passes through DpapiProtectedStringConverter when it is read
            // from or written to the file.
            get { return (string)this["password"]; }
            set { this["password"] = value; }
        }

        /// <summary>
        /// Overides the parent behavior to allow reading of the old clearTextPassword attribute.
        /// </summary>
        /// <param name="name">The name of the unrecognized attribute.</param>
        /// <param name="value">The value of the unrecognized attribute.</param>
        /// <returns>
        /// true when an unknown attribute is encountered while deserializing; otherwise, false.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        protected override bool OnDeserializeUnrecognizedAttribute(string name, string value)
        {
            // The legacy clearTextPassword attribute is mapped to the password so older files
            // still load. It is assigned through the setter, so that value does not pass through
            // the converter.
            if (name == "clearTextPassword")
            {
                Password = value;
                return true;
            }

            // Lower-case username is the older spelling of userName. Attribute names are
            // case-sensitive, so it arrives here instead of binding to UserName.
            if (name == "username")
            {
                UserName = value;
                return true;
            }

            // Any other unknown name goes to the base, which reports it as unrecognized, and
            // loading fails.
            return base.OnDeserializeUnrecognizedAttribute(name, value);
        }
    }
}
