using System;
using System.Configuration;

using Brarebex.Configuration;
using Brarebex.EvdaDor.Configuration;

namespace Brarebex.EvdaDor.Legal
{
	/// <summary>
	/// Configuration of De-Mail and E-Postbrief: whether it is on, the trusted De-Mail domains and the
	/// domains allowed to ask for a confirmation of retrieve.
	/// </summary>
	public class LegallyCompliantMailServiceConfigurationSection : ConfigurationSection
	{
		public const string ConfigurationSectionName = "brarebex.evdador.legallyCompliantMail";

		[ConfigurationProperty("isEnabled", DefaultValue = true)]
		public bool IsEnabled
		{
			get => (bool)this["isEnabled"];
			set => this["isEnabled"] = value;
		}

		[ConfigurationProperty("deMailDomains")]
		public DomainReferenceConfigurationElementCollection DeMailDomains => (DomainReferenceConfigurationElementCollection)this["deMailDomains"];

		[ConfigurationProperty("domainsAllowedForConfirmationOfRetrieve")]
		public DomainReferenceConfigurationElementCollection DomainsAllowedForConfirmationOfRetrieve => (DomainReferenceConfigurationElementCollection)this["domainsAllowedForConfirmationOfRetrieve"];

		/// <summary>
		/// Returns the stored section, or null when there is none.
		/// </summary>
		public static LegallyCompliantMailServiceConfigurationSection Open(IConfigurationManager configurationManager)
		{
			if (configurationManager == null)
			{
				throw new ArgumentNullException(nameof(configurationManager));
			}

			return configurationManager.GetSection<LegallyCompliantMailServiceConfigurationSection>(ConfigurationSectionName);
		}

		/// <summary>
		/// Registers a new, empty section with the manager and returns it.
		/// </summary>
		public static LegallyCompliantMailServiceConfigurationSection Create(IConfigurationManager configurationManager)
		{
			if (configurationManager == null)
			{
				throw new ArgumentNullException(nameof(configurationManager));
			}

			var result = new LegallyCompliantMailServiceConfigurationSection();

			configurationManager.CreateSection(ConfigurationSectionName, result);

			return result;
		}
	}
}
