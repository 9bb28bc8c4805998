using System;
using System.Configuration;

using JetBrains.Annotations;

using Brarebex.Configuration;
using Brarebex.EvdaDor.Configuration;

namespace Brarebex.EvdaDor.TextMessaging
{
	/// <summary>
	/// Configuration of the text message provider profiles.
	/// </summary>
	public sealed class TextMessageServiceConfigurationSection : ConfigurationSection
	{
		private const string SectionName = "brarebex.evdador.textmessaging";

		/// <summary>
		/// Gets the provider profiles.
		/// </summary>
		[ConfigurationProperty("providers")]
		public TextMessageProviderConfigurationElementCollection Providers => (TextMessageProviderConfigurationElementCollection)this["providers"];

		/// <summary>
		/// Opens the section, or returns <see langword="null"/> if it does not exist.
		/// </summary>
		public static TextMessageServiceConfigurationSection Open([NotNull] IConfigurationManager configurationManager)
		{
			if (configurationManager == null)
				throw new ArgumentNullException(nameof(configurationManager));

			return configurationManager.GetSection<TextMessageServiceConfigurationSection>(SectionName);
		}

		/// <summary>
		/// Creates the section in the configuration.
		/// </summary>
		public static TextMessageServiceConfigurationSection Create([NotNull] IConfigurationManager configurationManager)
		{
			if (configurationManager == null)
				throw new ArgumentNullException(nameof(configurationManager));

			var section = new TextMessageServiceConfigurationSection();
			configurationManager.CreateSection(SectionName, section);

			return section;
		}
	}
}
