using System.Configuration;

namespace Brarebex.EvdaDor.AntiSpam
{
    /// <summary>
    /// The administrative address of an owned domain.
    /// </summary>
    public sealed class DomainAdministrativeAddressConfigurationElement : AdministrativeAddressConfigurationElement
    {
        /// <summary>
        ///     Gets or sets the owned domain.
        /// </summary>
        [ConfigurationProperty("domain", IsRequired = true, IsKey = true)]
        public string Domain
        {
            get { return (string)base["domain"]; }
            set { base["domain"] = value; }
        }
    }
}
