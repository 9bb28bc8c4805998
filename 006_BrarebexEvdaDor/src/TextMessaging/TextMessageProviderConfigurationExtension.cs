/*
 * Converts text message provider profiles in both directions between configuration elements and
 * the replicated profile. The concrete element subtype is mapped to a provider type enum and back
 * again. The common HTTP settings are copied field by field. Gateway belongs only to the AnySms
 * subtype. A profile that goes out and back returns as the same subtype with the same values.
 */
using System;

using Brarebex.EvdaDor.Configuration;

namespace Brarebex.EvdaDor.TextMessaging
{
	/// <summary>
	/// Converts text message provider profiles between their configuration elements and the form they are replicated in.
	/// </summary>
	public static class TextMessageProviderConfigurationExtension
	{
		/// <summary>
		/// Converts the configuration element to a profile.
		/// </summary>
		public static TextMessageProviderConfiguration ConvertToConfiguration(this TextMessageProviderConfigurationElement element)
		{
			if (element == null)
				throw new ArgumentNullException(nameof(element));

			// The cast throws InvalidCastException for an element that is not an HTTP provider
			// element.
			var httpElement = (HttpTextMessageProviderConfigurationElement)element;

			// Gateway is taken only from an AnySms element. Every other provider type gets 0.
			return new TextMessageProviderConfiguration
			{
				Name = httpElement.Name,
				ProviderType = GetProviderType(httpElement),
				Hostname = httpElement.Hostname,
				Port = httpElement.Port,
				ProtocolEncryption = httpElement.ProtocolEncryption,
				RelativePathTemplate = httpElement.RelativePathTemplate,
				Sender = httpElement.Sender,
				DefaultCountryCode = httpElement.DefaultCountryCode,
				Username = httpElement.Username,
				Password = httpElement.Password,
				Gateway = (httpElement as AnySmsHttpTextMessageProviderConfigurationElement)?.Gateway ?? 0,
			};
		}

		/// <summary>
		/// Converts the profile to the configuration element of its provider type.
		/// </summary>
		public static TextMessageProviderConfigurationElement ConvertToConfigurationElement(this TextMessageProviderConfiguration configuration)
		{
			if (configuration == null)
				throw new ArgumentNullException(nameof(configuration));

			HttpTextMessageProviderConfigurationElement element;
			// The provider type picks the concrete element to create. Gateway is copied only in
			// the AnySms case.
			switch (configuration.ProviderType)
			{
				case TextMessageProviderType.AnySms:
					element = new AnySmsHttpTextMessageProviderConfigurationElement { Gateway = configuration.Gateway };
					break;
				case TextMessageProviderType.CmTelecom:
					element = new CmTelecomHttpTextMessageProviderConfigurationElement();
					break;
				case TextMessageProviderType.TynTec:
					element = new TynTecHttpTextMessageProviderConfigurationElement();
					break;
				case TextMessageProviderType.WhateverMobile:
					element = new WhateverMobileTextMessageProviderConfigurationElement();
					break;
				// An unknown provider type throws ArgumentOutOfRangeException carrying the value.
				// New types must be added here and in GetProviderType.
				default:
					throw new ArgumentOutOfRangeException(nameof(configuration), configuration.ProviderType, "The text message provider type is unknown.");
			}

			// Shared fields are set after the subtype is chosen. Gateway is the only field set per
			// case.
			element.Name = configuration.Name;
			element.Hostname = configuration.Hostname;
			element.Port = configuration.Port;
			element.ProtocolEncryption = configuration.ProtocolEncryption;
			element.RelativePathTemplate = configuration.RelativePathTemplate;
			element.Sender = configuration.Sender;
			element.DefaultCountryCode = configuration.DefaultCountryCode;
			element.Username = configuration.Username;
			element.Password = configuration.Password;

			return element;
		}

		/// <summary>
		/// Matches on the runtime type in the listed order. Any other subtype throws with its type
		/// in the exception.
		/// </summary>
		private static TextMessageProviderType GetProviderType(HttpTextMessageProviderConfigurationElement element)
		{
			switch (element)
			{
				case AnySmsHttpTextMessageProviderConfigurationElement _:
					return TextMessageProviderType.AnySms;
				case CmTelecomHttpTextMessageProviderConfigurationElement _:
					return TextMessageProviderType.CmTelecom;
				case TynTecHttpTextMessageProviderConfigurationElement _:
					return TextMessageProviderType.TynTec;
				case WhateverMobileTextMessageProviderConfigurationElement _:
					return TextMessageProviderType.WhateverMobile;
				default:
					throw new ArgumentOutOfRangeException(nameof(element), element.GetType(), "The text message provider type is unknown.");
			}
		}
	}
}
