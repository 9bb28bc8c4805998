/*
 * Configuration element holding one encryption-algorithm setting, read and written through the
 * "encryptionAlgorithm" attribute; when the attribute is absent the getter yields RSAOAEP.
 */
using System.Configuration;

using Brarebex.Security.Cryptography.Keys;

namespace Brarebex.EvdaDor.Security.Cryptography
{
    public sealed class InboundEncryptionAlgorithmsConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("encryptionAlgorithm", DefaultValue = EncryptionAlgorithm.RSAOAEP)]
        public EncryptionAlgorithm EncryptionAlgorithm
        {
            get
            {
                // The indexer returns object, so the value is cast back to the enum.
                return (EncryptionAlgorithm)this["encryptionAlgorithm"];
            }
            set
            {
                this["encryptionAlgorithm"] = value;
            }
        }
    }
}
