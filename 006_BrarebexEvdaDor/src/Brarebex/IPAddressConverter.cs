/*
 * Maps IPAddress values, IPv4 or IPv6, to text and back for code that converts values through a
 * TypeConverter; all other types go to the base converter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Net;

namespace Brarebex
{
	/// <summary>
	/// Converts an IP address to its text, such as "192.0.2.1" or "2001:db8::1", and back. An
	/// empty text stands for no address.
	/// </summary>
	public class IPAddressConverter : TypeConverter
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
				// Blank text gives null instead of an error.
				if (string.IsNullOrWhiteSpace(text))
				{
					return null;
				}

				// The text is trimmed before parsing, but the error message quotes it as given;
				// for example, "host.example" fails with a FormatException.
				if (!IPAddress.TryParse(text.Trim(), out IPAddress address))
				{
					throw new FormatException(string.Format(CultureInfo.InvariantCulture, "'{0}' is not a valid IP address.", text));
				}

				return address;
			}

			return base.ConvertFrom(context, culture, value);
		}

		/// <inheritdoc />
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string))
			{
				// A value that is not an IPAddress makes the cast throw InvalidCastException.
				return value == null ? string.Empty : ((IPAddress)value).ToString();
			}

			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
