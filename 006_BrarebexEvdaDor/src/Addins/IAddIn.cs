using System;
using System.Collections.Generic;

namespace Brarebex.EvdaDor.Addins
{
	/// <summary>
	/// An add-in: a set of modules that the <see cref="IAddInService"/> loads when its configuration names the add-in.
	/// </summary>
	public interface IAddIn
	{
		Guid Id { get; }

		string Name { get; }

		/// <summary>
		/// Gets the modules the add-in provides. It is read once, when the add-in is loaded.
		/// </summary>
		IEnumerable<IAddInModuleDescription> Modules { get; }

		/// <summary>
		/// Initializes the add-in, after all add-ins are loaded.
		/// </summary>
		void Initialize();
	}
}
