using System;
using System.Collections.Concurrent;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// The configuration element types of the add-in modules, by the id of their module.
	/// </summary>
	public static class ConfigurationKnownTypes
	{
		private static readonly ConcurrentDictionary<Guid, Type> _ConfigurationElementTypes = new ConcurrentDictionary<Guid, Type>();

		/// <summary>
		/// Registers the configuration element type of the module with the given id; a later registration replaces an earlier one.
		/// </summary>
		public static void RegisterConfigurationElementType(Guid moduleId, Type configurationElementType)
		{
			_ConfigurationElementTypes[moduleId] = configurationElementType;
		}
	}
}
