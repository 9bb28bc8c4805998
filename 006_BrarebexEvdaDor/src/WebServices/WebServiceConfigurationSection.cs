using System;
using System.Configuration;

using JetBrains.Annotations;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// The port and certificate the web services are hosted with and the client certificates
    /// permitted to call them.
    /// </summary>
    public sealed class WebServiceConfigurationSection : ConfigurationSection
    {
        private const string SectionName = "brarebex.evdador.webservices";

        /// <summary>
        /// Opens the section, and adds it with its defaults when the configuration has none.
        /// </summary>
        public static WebServiceConfigurationSection OpenOrCreate([NotNull] IConfigurationManager configurationManager)
        {
            if (configurationManager == null)
            {
                throw new ArgumentNullException(nameof(configurationManager));
            }

            var section = configurationManager.GetSection<WebServiceConfigurationSection>(SectionName);
            if (section == null)
            {
                section = new WebServiceConfigurationSection();
                configurationManager.CreateSection(SectionName, section);
            }

            return section;
        }

        /// <summary>
        /// Gets or sets the TCP port of the HTTP endpoints. The default is 80, as for the legacy connection strings.
        /// </summary>
        [ConfigurationProperty("port", DefaultValue = 80)]
        [IntegerValidator(MinValue = 1, MaxValue = 65535)]
        public int Port
        {
            get => (int)this["port"];
            set => this["port"] = value;
        }

        /// <summary>
        /// Gets or sets the thumbprint of the certificate in the computer's personal store the services are hosted with.
        /// </summary>
        [ConfigurationProperty("serverCertificateThumbprint")]
        public string ServerCertificateThumbprint
        {
            get => (string)this["serverCertificateThumbprint"];
            set => this["serverCertificateThumbprint"] = value;
        }

        [ConfigurationProperty("permittedClientCertificates")]
        public PermittedClientCertificateElementCollection PermittedClientCertificates => (PermittedClientCertificateElementCollection)this["permittedClientCertificates"];
    }
}
