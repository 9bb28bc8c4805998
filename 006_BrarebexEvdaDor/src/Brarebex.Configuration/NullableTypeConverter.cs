using System;
using System.ComponentModel;
using System.Globalization;

namespace Brarebex.Configuration
{
    /// <summary>
    /// Converts a configuration attribute to a nullable value and back: an empty attribute stands
    /// for <c>null</c>, any other text is converted by the type converter of <typeparamref name="T"/>.
    /// </summary>
    /// <typeparam name="T">The underlying value type, for example <see cref="TimeSpan"/>.</typeparam>
    public class NullableTypeConverter<T> : TypeConverter
        where T : struct
    {
        private static readonly TypeConverter UnderlyingConverter = TypeDescriptor.GetConverter(typeof(T));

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
                if (string.IsNullOrWhiteSpace(text))
                {
                    return null;
                }

                return (T?)(T)UnderlyingConverter.ConvertFrom(context, culture ?? CultureInfo.InvariantCulture, text.Trim());
            }

            return base.ConvertFrom(context, culture, value);
        }

        /// <inheritdoc />
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                if (value == null)
                {
                    return string.Empty;
                }

                return UnderlyingConverter.ConvertTo(context, culture ?? CultureInfo.InvariantCulture, value, typeof(string));
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
