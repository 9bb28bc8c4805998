using System.ComponentModel;
using System.Configuration;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.WebPortal
{
    /// <summary>
    /// The machine key of a web role: the keys ASP.NET signs and encrypts its authentication
    /// tickets and view state with. All web roles of an installation get the same keys so that a
    /// ticket issued by one is accepted by the others.
    /// </summary>
    public sealed class WebPortalMachineKeyConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets the id of the web role the key is configured on.
        /// </summary>
        [ConfigurationProperty("roleId", IsRequired = true, IsKey = true)]
        public string RoleId
        {
            get { return (string)this["roleId"]; }
            set { this["roleId"] = value; }
        }

        /// <summary>
        /// Gets or sets the hexadecimal key that signs the data.
        /// </summary>
        [ConfigurationProperty("validationKey", IsRequired = true)]
        [TypeConverter(typeof(DpapiProtectedStringConverter))]
        public string ValidationKey
        {
            get { return (string)this["validationKey"]; }
            set { this["validationKey"] = value; }
        }

        /// <summary>
        /// Gets or sets the hexadecimal key that encrypts the data.
        /// </summary>
        [ConfigurationProperty("decryptionKey", IsRequired = true)]
        [TypeConverter(typeof(DpapiProtectedStringConverter))]
        public string DecryptionKey
        {
            get { return (string)this["decryptionKey"]; }
            set { this["decryptionKey"] = value; }
        }

        /// <summary>
        /// Gets or sets the name of the signing algorithm, as the validation attribute of the machineKey element takes it.
        /// </summary>
        [ConfigurationProperty("validation", DefaultValue = "HMACSHA256")]
        public string Validation
        {
            get { return (string)this["validation"]; }
            set { this["validation"] = value; }
        }

        /// <summary>
        /// Gets or sets the name of the encryption algorithm, as the decryption attribute of the machineKey element takes it.
        /// </summary>
        [ConfigurationProperty("decryption", DefaultValue = "AES")]
        public string Decryption
        {
            get { return (string)this["decryption"]; }
            set { this["decryption"] = value; }
        }
    }
}
