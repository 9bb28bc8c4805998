using System;
using System.Configuration;

using JetBrains.Annotations;

using IConfigurationManager = Brarebex.Configuration.IConfigurationManager;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// The content filter sets, the actions their entries refer to, and the subject prefixes of
	/// filtered mails, stored under <see cref="ConfigurationSectionName"/>.
	/// </summary>
	public sealed class ContentFilterConfigurationSection : ConfigurationSection
	{
		public const string ConfigurationSectionName = "brarebex.evdador.contentfilter";

		/// <summary>
		/// Gets the content filter sets.
		/// </summary>
		[ConfigurationProperty("contentFilters")]
		public ContentFilterSetConfigurationElementCollection ContentFilters => (ContentFilterSetConfigurationElementCollection)this["contentFilters"];

		/// <summary>
		/// Gets the actions the entries of the content filter sets refer to by name.
		/// </summary>
		[ConfigurationProperty("actions")]
		public ContentFilterActionsConfigurationElement Actions => (ContentFilterActionsConfigurationElement)this["actions"];

		/// <summary>
		/// Gets the prefixes put in front of the subject of filtered mails.
		/// </summary>
		[ConfigurationProperty("messagePrefixes")]
		public ContentFilterMessagePrefixesConfigurationElement MessagePrefixes => (ContentFilterMessagePrefixesConfigurationElement)this["messagePrefixes"];

		/// <summary>
		/// Returns the stored section, or <c>null</c> if there is none.
		/// </summary>
		public static ContentFilterConfigurationSection Open([NotNull] IConfigurationManager configurationManager)
		{
			if (configurationManager == null)
			{
				throw new ArgumentNullException(nameof(configurationManager));
			}

			return configurationManager.GetSection<ContentFilterConfigurationSection>(ConfigurationSectionName);
		}

		/// <summary>
		/// Registers a new, empty section with the manager and returns it.
		/// </summary>
		public static ContentFilterConfigurationSection Create([NotNull] IConfigurationManager configurationManager)
		{
			if (configurationManager == null)
			{
				throw new ArgumentNullException(nameof(configurationManager));
			}

			var result = new ContentFilterConfigurationSection();

			configurationManager.CreateSection(ConfigurationSectionName, result);

			return result;
		}
	}
}
