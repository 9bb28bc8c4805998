namespace Brarebex.EvdaDor.IntranetServices
{
    using System.Configuration;
    using System.ComponentModel;
    using System.Net;
    using Brarebex;

    /// <summary>
    /// Represents an IP address in the IP address configuration section.
    /// </summary>
    public sealed class IPAddressConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets the IP address.
        /// </summary>
        [ConfigurationProperty("address")]
        [TypeConverter(typeof(IPAddressConverter))]
        public IPAddress Address
        {
            // IPAddressConverter turns the address attribute text into an IPAddress, which lets
            // the getter cast the stored value directly.
            get { return (IPAddress)this["address"]; }
            set { this["address"] = value; }
        }
    }
}
