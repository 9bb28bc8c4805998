/*
 * Configuration element holding the license key, a Base64-encoded signature and the signature
 * time, which SignedOn exposes as a UTC DateTime built over the stored tick count.
 */
using System;
using System.ComponentModel;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Licencing
{
    public class LicenseConfigurationElement : ConfigurationElement
    {
        public DateTime? SignedOn
        {
            get
            {
                if (SignatureDate == null)
                {
                    return null;
                }

                return new DateTime(SignatureDate.Value, DateTimeKind.Utc);
            }
            // Only the ticks are stored, so the Kind of the assigned value is dropped and every
            // read returns UTC; assigning null clears the attribute.
            set => SignatureDate = value?.Ticks;
        }

        [ConfigurationProperty("signatureDate")]
        [PublicAPI]
        public long? SignatureDate
        {
            get => (long?)this["signatureDate"];
            set => this["signatureDate"] = value;
        }

        [ConfigurationProperty("signature")]
        [TypeConverter(typeof(Base64TypeConverter))]
        public byte[] Signature
        {
            get => (byte[])this["signature"];
            set => this["signature"] = value;
        }

        [ConfigurationProperty("licenseKey")]
        public string LicenseKey
        {
            get => (string)this["licenseKey"];
            set => this["licenseKey"] = value;
        }

        /// <summary>
        /// Accepts a signedOn attribute and ignores it, so configurations that contain it load
        /// instead of failing on an unrecognized attribute.
        /// </summary>
        protected override bool OnDeserializeUnrecognizedAttribute(string name, string value)
        {
            if (name == "signedOn")
            {
                return true;
            }

            return base.OnDeserializeUnrecognizedAttribute(name, value);
        }
    }
}
