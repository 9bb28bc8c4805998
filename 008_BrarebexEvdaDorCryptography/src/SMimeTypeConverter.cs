/*
 * Converts between SMimeType values and their smime-type parameter text in both directions, and is
 * attached to the enum as its TypeConverter. Parsing is lenient and maps text it does not
 * recognize to None. Formatting is strict and throws for any value that has no text form. Both
 * directions handle only the string type.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Brarebex.EvdaDor.Cryptography
{
	public sealed class SMimeTypeConverter : TypeConverter
	{
		// ReSharper disable once SA1310
		private const string EnvelopedData = "enveloped-data";

		// ReSharper disable once SA1310
		private const string AuthEnvelopedData = "authEnveloped-data";

		// ReSharper disable once SA1310
		private const string SignedData = "signed-data";

		// ReSharper disable once SA1310
		private const string CertsOnly = "certs-only";

		// ReSharper disable once SA1310
		private const string CompressedData = "compressed-data";

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(string);
		}

		/// <summary>
		/// Matching ignores case and is ordinal, so SIGNED-DATA gives SignedData. Null, empty or
		/// unknown text returns None instead of throwing. A non-string value fails the direct cast
		/// with InvalidCastException.
		/// </summary>
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string data = (string)value;

			if (!string.IsNullOrEmpty(data))
			{
				if (data.Equals(EnvelopedData, StringComparison.OrdinalIgnoreCase))
					return SMimeType.EnvelopedData;

				if (data.Equals(AuthEnvelopedData, StringComparison.OrdinalIgnoreCase))
					return SMimeType.AuthEnvelopedData;

				if (data.Equals(SignedData, StringComparison.OrdinalIgnoreCase))
					return SMimeType.SignedData;

				if (data.Equals(CertsOnly, StringComparison.OrdinalIgnoreCase))
					return SMimeType.CertsOnly;

				if (data.Equals(CompressedData, StringComparison.OrdinalIgnoreCase))
					return SMimeType.CompressedData;
			}

			return SMimeType.None;
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// An unsupported destination type gives an empty string instead of an exception.
			if (!CanConvertTo(context, destinationType))
			{
				return string.Empty;
			}

			SMimeType smimeType = (SMimeType)value;

			switch (smimeType)
			{
				case SMimeType.CertsOnly:
					return CertsOnly;

				case SMimeType.CompressedData:
					return CompressedData;

				case SMimeType.EnvelopedData:
					return EnvelopedData;

				case SMimeType.SignedData:
					return SignedData;

				case SMimeType.AuthEnvelopedData:
					return AuthEnvelopedData;

				// Any value without a text constant ends here, so None, which ConvertFrom can
				// return, cannot be converted back.
				default:
					throw new InvalidOperationException($"SMime type '{smimeType}' cannot be converted");
			}
		}
	}
}
