/*
 * Maps byte arrays to Base64 text and back for code that converts values through a TypeConverter;
 * all other source and target types go to the base converter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Brarebex
{
	/// <summary>
	/// Converts a byte array to its Base64 text and back. An empty text stands for no value.
	/// </summary>
	public class Base64TypeConverter : TypeConverter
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
				// Blank or whitespace text yields null; any other text is trimmed and decoded, and
				// text that is not Base64 makes Convert throw FormatException. Example: " AQID "
				// decodes to {1, 2, 3}.
				return string.IsNullOrWhiteSpace(text) ? null : Convert.FromBase64String(text.Trim());
			}

			return base.ConvertFrom(context, culture, value);
		}

		/// <inheritdoc />
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string))
			{
				// Null gives the empty string; an empty array also gives the empty string, which
				// reads back as null and not as an empty array.
				return value == null ? string.Empty : Convert.ToBase64String((byte[])value);
			}

			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
