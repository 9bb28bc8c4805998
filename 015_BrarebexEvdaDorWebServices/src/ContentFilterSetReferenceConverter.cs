using System;
using System.ComponentModel;
using System.Globalization;

namespace Brarebex.EvdaDor.WebServices
{
    /// <summary>
    /// Converts a <see cref="ContentFilterSetReference"/> to the text stored in the configuration
    /// file and back: the name of the set, or an empty text for the built-in set.
    /// </summary>
    public class ContentFilterSetReferenceConverter : TypeConverter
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

        /// <inheritdoc />
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                return (ContentFilterSetReference)text;
            }

            return base.ConvertFrom(context, culture, value);
        }

        /// <inheritdoc />
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return value == null ? string.Empty : ((ContentFilterSetReference)value).ToString();
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
