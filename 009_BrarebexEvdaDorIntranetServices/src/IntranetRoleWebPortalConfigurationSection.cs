using System;
using System.Configuration;

using Brarebex.Configuration;
using Brarebex.EvdaDor.Configuration;
using Brarebex.EvdaDor.WebPortal;

namespace Brarebex.EvdaDor.IntranetServices
{
	/// <summary>
	/// Provides an encapsulation of the intranet role web portal configuration.
	/// </summary>
	public sealed class IntranetRoleWebPortalConfigurationSection : WebPortalConfigurationSection
	{
		/// <summary>
		/// Gets the web portal large file storage base directory.
		/// </summary>
		[ConfigurationProperty("largeFileStorage")]
		public LargeFileStorageConfigurationElementCollection LargeFileStorage
		{
			// Read-only collection property; it is edited in place.
			get { return (LargeFileStorageConfigurationElementCollection)this["largeFileStorage"]; }
		}

		/// <summary>
		/// Gets a collection of all machine keys.
		/// </summary>
		/// <value>The machine key collection.</value>
		[ConfigurationProperty("machineKeys")]
		public WebPortalMachineKeysConfigurationElementCollection EncryptionKeys
		{
			// The property name differs from the "machineKeys" attribute it reads.
			get { return (WebPortalMachineKeysConfigurationElementCollection)this["machineKeys"]; }
		}

		/// <summary>
		/// Gets the IntranetRoleWebPortalConfigurationSection instance that has been stored in the provided configuration manager.
		/// </summary>
		/// <param name="configurationManager">The configuration manager to open the configuration in.</param>
		/// <returns>An instance of IntranetRoleWebPortalConfigurationSection class that has been stored in the configuration; or null, if it is not present.</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="configurationManager"/> is <c>null</c>.</exception>
		public static IntranetRoleWebPortalConfigurationSection Open(IConfigurationManager configurationManager)
		{
			if (configurationManager == null)
			{
				throw new ArgumentNullException(nameof(configurationManager));
			}

			// Open and Create must use the same section name; a section stored under another name
			// is not found, and null is returned.
			return configurationManager.GetSection<IntranetRoleWebPortalConfigurationSection>("brarebex.evdador.intranetservices.webportal");
		}

		/// <summary>
		/// Creates a default instance of the IntranetRoleWebPortalConfigurationSection class.
		/// </summary>
		/// <param name="configurationManager">The configuration manager to create the configuration section in.</param>
		/// <returns>The newly created instance of the IntranetRoleWebPortalConfigurationSection class.</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="configurationManager"/> is <c>null</c>.</exception>
		public static IntranetRoleWebPortalConfigurationSection Create(IConfigurationManager configurationManager)
		{
			if (configurationManager == null)
			{
				throw new ArgumentNullException(nameof(configurationManager));
			}

			var section = new IntranetRoleWebPortalConfigurationSection();
			// The section is registered with the manager before it is returned, so changes to it
			// are part of that configuration.
			configurationManager.CreateSection("brarebex.evdador.intranetservices.webportal", section);

			return section;
		}
	}
}
