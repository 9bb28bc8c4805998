/*
 * Reads or registers the configuration section that lists the add-ins, always under the fixed name
 * brarebex.evdador.addins, through an IConfigurationManager. Open fetches the section already
 * stored, and Create makes an empty one and registers it before returning it.
 */
using System;
using System.Configuration;

using JetBrains.Annotations;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.Addins
{
	/// <summary>
	/// The add-ins a server loads.
	/// </summary>
	public sealed class AddinConfigurationSection : ConfigurationSection
	{
		private const string SectionName = "brarebex.evdador.addins";

		public static AddinConfigurationSection Open([NotNull] IConfigurationManager configurationManager)
		{
			if (configurationManager == null)
			{
				throw new ArgumentNullException(nameof(configurationManager));
			}

			return configurationManager.GetSection<AddinConfigurationSection>(SectionName);
		}

		public static AddinConfigurationSection Create([NotNull] IConfigurationManager configurationManager)
		{
			if (configurationManager == null)
			{
				throw new ArgumentNullException(nameof(configurationManager));
			}

			// The method returns the same instance it registers, so add-ins added to it belong to
			// that registered section.
			var section = new AddinConfigurationSection();
			configurationManager.CreateSection(SectionName, section);
			return section;
		}

		/// <summary>
		/// The base indexer supplies the collection under the "addIns" key, so it never has to be
		/// created by hand.
		/// </summary>
		[ConfigurationProperty("addIns")]
		public AddInReferenceElementCollection AddIns => (AddInReferenceElementCollection)this["addIns"];
	}
}
