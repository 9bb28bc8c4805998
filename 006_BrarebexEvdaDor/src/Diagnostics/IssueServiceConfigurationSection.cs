using System;
using System.Configuration;

using JetBrains.Annotations;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.Diagnostics
{
	/// <summary>
	/// The settings of the issue service: the ids of issues that are not to be shown.
	/// </summary>
	public class IssueServiceConfigurationSection : ConfigurationSection
	{
		public const string ConfigurationSectionName = "brarebex.evdador.issueservice";

		[ConfigurationProperty("issuesToIgnore")]
		public IssueToIgnoreConfigurationElementCollection IssuesToIgnore => (IssueToIgnoreConfigurationElementCollection)this["issuesToIgnore"];

		/// <summary>
		/// Returns the stored section, or null if there is none.
		/// </summary>
		public static IssueServiceConfigurationSection Open([NotNull] IConfigurationManager configurationManager)
		{
			if (configurationManager == null)
			{
				throw new ArgumentNullException(nameof(configurationManager));
			}

			return configurationManager.GetSection<IssueServiceConfigurationSection>(ConfigurationSectionName);
		}

		/// <summary>
		/// Adds a new, empty section to the configuration and returns it.
		/// </summary>
		public static IssueServiceConfigurationSection Create([NotNull] IConfigurationManager configurationManager)
		{
			if (configurationManager == null)
			{
				throw new ArgumentNullException(nameof(configurationManager));
			}

			var result = new IssueServiceConfigurationSection();

			configurationManager.CreateSection(ConfigurationSectionName, result);

			return result;
		}
	}

	/// <summary>
	/// The id of an issue that is not to be shown.
	/// </summary>
	public class IssueToIgnoreConfigurationElement : ConfigurationElement
	{
		[ConfigurationProperty("id", IsRequired = true, IsKey = true)]
		public string Id
		{
			get => (string)this["id"];
			set => this["id"] = value;
		}
	}

	[ConfigurationCollection(typeof(IssueToIgnoreConfigurationElement), AddItemName = "issue")]
	public sealed class IssueToIgnoreConfigurationElementCollection : ConfigurationElementCollection<IssueToIgnoreConfigurationElement, string>
	{
		/// <inheritdoc />
		protected override object GetElementKey([NotNull] IssueToIgnoreConfigurationElement element)
		{
			if (element == null)
			{
				throw new ArgumentNullException(nameof(element));
			}

			return element.Id;
		}
	}
}
