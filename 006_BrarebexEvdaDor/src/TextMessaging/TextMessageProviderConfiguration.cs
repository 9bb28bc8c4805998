using System;

using Brarebex.EvdaDor.Configuration;

namespace Brarebex.EvdaDor.TextMessaging
{
    /// <summary>
    /// A profile of a service that text messages are sent through over HTTP.
    /// </summary>
    [Serializable]
    public class TextMessageProviderConfiguration
    {
        public string Name { get; set; }

        public TextMessageProviderType ProviderType { get; set; }

        public string Hostname { get; set; }

        public int Port { get; set; }

        public ProtocolEncryption ProtocolEncryption { get; set; }

        /// <summary>
        /// Gets or sets the template of the path and query requested, with the placeholders
        /// sender, recipient, body, username and password.
        /// </summary>
        public string RelativePathTemplate { get; set; }

        public string Sender { get; set; }

        /// <summary>
        /// Gets or sets the country calling code put in front of phone numbers without one.
        /// </summary>
        public string DefaultCountryCode { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the gateway the messages are sent through; used by <see cref="TextMessageProviderType.AnySms"/> only.
        /// </summary>
        public int Gateway { get; set; }
    }
}
