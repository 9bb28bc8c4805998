using System;
using System.Configuration;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// The configured text message providers, keyed by name. Each kind of provider is written
	/// under its own tag name.
	/// </summary>
	public sealed class TextMessageProviderConfigurationElementCollection : DynamicConfigurationElementCollection<TextMessageProviderConfigurationElement, string>
	{
		static TextMessageProviderConfigurationElementCollection()
		{
			RegisterType<AnySmsHttpTextMessageProviderConfigurationElement>("anySms");
			RegisterType<CmTelecomHttpTextMessageProviderConfigurationElement>("cmTelecom");
			RegisterType<TynTecHttpTextMessageProviderConfigurationElement>("tynTec");
			RegisterType<WhateverMobileTextMessageProviderConfigurationElement>("whateverMobile");
		}

		/// <inheritdoc />
		protected override object GetElementKey([NotNull] TextMessageProviderConfigurationElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			return element.Name;
		}
	}
}
