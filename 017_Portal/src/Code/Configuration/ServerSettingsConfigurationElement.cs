using System;
using System.ComponentModel;
using System.Configuration;

using JetBrains.Annotations;

namespace Portal.Code.Configuration
{
    [UsedImplicitly]
    public sealed class ServerSettingsConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets the URL that external users can use to connect to the server
        /// </summary>
        [ConfigurationProperty("externalServerUrl")]
        [TypeConverter(typeof(UriTypeConverter))]
        public Uri ExternalServerUrl
        {
            // The UriTypeConverter turns the configured string into a Uri. Null is returned when
            // the attribute is absent, because no default is set.
            get => (Uri)this["externalServerUrl"];
            set => this["externalServerUrl"] = value;
        }
    }
}
