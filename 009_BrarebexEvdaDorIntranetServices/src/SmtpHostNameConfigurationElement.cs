namespace Brarebex.EvdaDor.IntranetServices
{
    using System.Configuration;
    using Brarebex.Configuration;

    using JetBrains.Annotations;
    
    /// <summary>
    /// Represents a configured smtp host name and the according role.
    /// </summary>
    public class SmtpHostNameConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets name of the role.
        /// </summary>
        [ConfigurationProperty("name")]
        public string RoleName
        {
            // RoleName is stored in the name attribute, and the collection keys entries by it, so
            // each role has at most one host name entry.
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        /// <summary>
        /// Gets or sets the configured smtp host name.
        /// </summary>
        [ConfigurationProperty("smtpHostName")]
        public string SmtpHostName
        {
            get { return (string)this["smtpHostName"]; }
            set { this["smtpHostName"] = value; }
        }
    }
}
