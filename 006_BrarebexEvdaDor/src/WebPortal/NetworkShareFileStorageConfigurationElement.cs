using System.ComponentModel;
using System.Configuration;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.WebPortal
{
    /// <summary>
    /// Stores large files on a network share.
    /// </summary>
    public sealed class NetworkShareFileStorageConfigurationElement : LargeFileStorageConfigurationElement
    {
        /// <summary>
        /// Gets or sets the UNC path of the share.
        /// </summary>
        [ConfigurationProperty("uncPath", IsRequired = true)]
        public string UncPath
        {
            get { return (string)this["uncPath"]; }
            set { this["uncPath"] = value; }
        }

        /// <summary>
        /// Gets or sets the user the share is accessed as.
        /// </summary>
        [ConfigurationProperty("username")]
        public string Username
        {
            get { return (string)this["username"]; }
            set { this["username"] = value; }
        }

        /// <summary>
        /// Gets or sets the password of <see cref="Username"/>.
        /// </summary>
        [ConfigurationProperty("password")]
        [TypeConverter(typeof(DpapiProtectedStringConverter))]
        public string Password
        {
            get { return (string)this["password"]; }
            set { this["password"] = value; }
        }
    }
}
