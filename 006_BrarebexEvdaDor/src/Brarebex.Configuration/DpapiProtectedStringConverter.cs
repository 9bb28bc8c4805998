using System;
using System.ComponentModel;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Brarebex.Configuration
{
    /// <summary>
    /// Keeps a secret, such as a password, protected in the configuration file: the attribute
    /// holds the text encrypted with the data protection API of the machine, in Base64, and the
    /// property the plain text.
    /// </summary>
    public class DpapiProtectedStringConverter : TypeConverter
    {
        /// <inheritdoc />
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        /// <inheritdoc />
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Decrypts the Base64 text of the attribute. An empty attribute gives an empty string.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string protectedText)
            {
                if (protectedText.Length == 0)
                {
                    return string.Empty;
                }

                byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(protectedText), null, DataProtectionScope.LocalMachine);
                return Encoding.UTF8.GetString(data);
            }

            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// Encrypts the plain text for the attribute. <c>null</c> and an empty string give an empty attribute.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                var plainText = (string)value;
                if (string.IsNullOrEmpty(plainText))
                {
                    return string.Empty;
                }

                byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText), null, DataProtectionScope.LocalMachine);
                return Convert.ToBase64String(data);
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
