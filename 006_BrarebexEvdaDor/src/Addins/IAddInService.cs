using System.Collections.Generic;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.Addins
{
	/// <summary>
	/// Loads the add-ins the configuration names and creates their modules.
	/// </summary>
	public interface IAddInService
	{
		/// <summary>
		/// Adds the add-in <typeparamref name="T"/> to the configuration if it is not named there yet.
		/// </summary>
		void EnsureAddInIsPresent<T>() where T : IAddIn;

		/// <summary>
		/// Gets the loaded modules that implement <typeparamref name="T"/>.
		/// </summary>
		IEnumerable<IAddInModuleDescription> GetModuleInfo<T>();

		/// <summary>
		/// Creates the module of the given configuration element.
		/// </summary>
		object Activate(SerializableConfigurationElement reference);

		/// <summary>
		/// Loads the add-ins the configuration names.
		/// </summary>
		void LoadAddIns();

		/// <summary>
		/// Initializes the loaded add-ins and their modules.
		/// </summary>
		void InitializeAddIns();

		/// <summary>
		/// Gets the module whose configuration type is the type of the given element.
		/// </summary>
		IAddInModuleDescription GetMetaInformation(SerializableConfigurationElement configurationElement);
	}
}
