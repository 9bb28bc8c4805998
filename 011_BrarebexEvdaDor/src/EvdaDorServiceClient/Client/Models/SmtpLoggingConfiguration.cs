/*
 * Holds SMTP logging settings: separate nullable switches for inbound and outbound mail, a path
 * string, and a list of domain pattern strings, each mapped to a camelCase JSON key.
 */
using System.Collections;
using System.Collections.Generic;
using Microsoft.Rest;
using Newtonsoft.Json;
using Brarebex.EvdaDor.ManagementConsole.EvdaDorServices.Models;

namespace Brarebex.EvdaDor.EvdaDorServiceClient.Client.Models
{
    public class SmtpLoggingConfiguration
    {
        public SmtpLoggingConfiguration()
        {
        }

        /// <summary>
        /// Initializes a new instance of the SmtpLoggingConfiguration
        /// class.
        /// </summary>
        public SmtpLoggingConfiguration(bool? isEnabledForInboundMails = default(bool?), bool? isEnabledForOutboundMails = default(bool?), string path = default(string), IList<string> domainPatterns = default(IList<string>))
        {
            IsEnabledForInboundMails = isEnabledForInboundMails;
            IsEnabledForOutboundMails = isEnabledForOutboundMails;
            Path = path;
            DomainPatterns = domainPatterns;
        }

        /// <summary>
        /// The two switches are independent, so inbound and outbound logging can each be true,
        /// false or unset (null).
        /// </summary>
        [JsonProperty(PropertyName = "isEnabledForInboundMails")]
        public bool? IsEnabledForInboundMails { get; set; }

        [JsonProperty(PropertyName = "isEnabledForOutboundMails")]
        public bool? IsEnabledForOutboundMails { get; set; }

        [JsonProperty(PropertyName = "path")]
        public string Path { get; set; }

        /// <summary>
        /// Patterns are kept as plain strings; the list reference passed to the constructor is
        /// stored as is, and null stays null.
        /// </summary>
        [JsonProperty(PropertyName = "domainPatterns")]
        public IList<string> DomainPatterns { get; set; }
    }
}
