using System;
using System.ComponentModel;
using System.Configuration;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.WebPortal
{
    /// <summary>
    /// Where the web portal is reached, and the secret the gateway roles authenticate with.
    /// </summary>
    public sealed class WebPortalServerConfigurationElement : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets the URL of the web portal for internal use.
        /// </summary>
        [ConfigurationProperty("internalUrl", DefaultValue = null)]
        public Uri InternalUrl
        {
            get { return (Uri)this["internalUrl"]; }
            set { this["internalUrl"] = value; }
        }

        /// <summary>
        /// Gets or sets the URL of the web portal for external use.
        /// </summary>
        [ConfigurationProperty("externalUrl", DefaultValue = null)]
        public Uri ExternalUrl
        {
            get { return (Uri)this["externalUrl"]; }
            set { this["externalUrl"] = value; }
        }

        /// <summary>
        /// Gets or sets which of the two URLs is shown in upload mails.
        /// </summary>
        [ConfigurationProperty("uploadUrlType", DefaultValue = WebPortalUploadUrl.External)]
        public WebPortalUploadUrl UploadUrlType
        {
            get { return (WebPortalUploadUrl)this["uploadUrlType"]; }
            set { this["uploadUrlType"] = value; }
        }

        /// <summary>
        /// Gets or sets the secret shared between the gateway roles and the web portal.
        /// </summary>
        [ConfigurationProperty("sharedSecret")]
        [TypeConverter(typeof(DpapiProtectedStringConverter))]
        public string SharedSecret
        {
            get { return (string)this["sharedSecret"]; }
            set { this["sharedSecret"] = value; }
        }
    }
}
