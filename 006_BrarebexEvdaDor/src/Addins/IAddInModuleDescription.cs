using System;

using Brarebex.Configuration;

namespace Brarebex.EvdaDor.Addins
{
	/// <summary>
	/// Describes a module of an add-in: the interface it implements and the configuration element it is created from.
	/// </summary>
	public interface IAddInModuleDescription
	{
		Guid Id { get; }

		/// <summary>
		/// Gets the interface the modules created by <see cref="Activate"/> implement.
		/// </summary>
		Type PublishedInterface { get; }

		/// <summary>
		/// Gets the type of the configuration element a module is created from, or null if the module has no configuration.
		/// </summary>
		Type ConfigurationType { get; }

		/// <summary>
		/// Creates a module from its configuration.
		/// </summary>
		object Activate(SerializableConfigurationElement configuration);

		/// <summary>
		/// Initializes the module description, after its add-in is initialized.
		/// </summary>
		void Initialize();
	}
}
