/*
 * Loads the add-in types listed in a configuration section, creates them through the Unity
 * container and collects the module descriptions each add-in publishes. Those modules later answer
 * lookups by published interface or by configuration element type. LoadAddIns has to run before
 * InitializeAddIns, GetModuleInfo, GetMetaInformation or Activate, because those only see modules
 * gathered while loading. EnsureAddInIsPresent only edits the configuration, so an add-in added
 * there is created on the next LoadAddIns.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using InfiniTec.Collection.Generic;

using JetBrains.Annotations;

using Brarebex.Collections.Generic;
using Brarebex.Configuration;
using Brarebex.EvdaDor.Configuration;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.WebServices;

using Unity;

namespace Brarebex.EvdaDor.Addins
{
	/// <summary>Resolves all available addins and loads their configurations.</summary>
	[UsedImplicitly]
	public sealed class AddInService : IAddInService
	{
		private static readonly InfiniTec.Diagnostics.Trace Trace = new InfiniTec.Diagnostics.Trace("Brarebex.SystemUtilities.AddinSystem");
		/// <summary>
		/// Module descriptions from every loaded add-in, collected across LoadAddIns calls; the set
		/// drops duplicates by equality.
		/// </summary>
		private readonly HashSet<IAddInModuleDescription> _Modules;
		private readonly AddinConfigurationSection _Configuration;
		/// <summary>
		/// Loaded add-in instances keyed by their Id; also used to skip types that are already
		/// loaded.
		/// </summary>
		private readonly InfiniTec.Collection.Generic.KeyedCollection<Guid, IAddIn> _Addins = new InfiniTec.Collection.Generic.KeyedCollection<Guid, IAddIn>(a => a.Id);

		private readonly IWebServicesManager _WebServicesManager;
		private readonly IUnityContainer _UnityContainer;

		public AddInService(IDiagnosticsService diagnosticsService, IWebServicesManager webServicesManager, IUnityContainer unityContainer)
		{
			if (diagnosticsService == null)
			{
				throw new ArgumentNullException(nameof(diagnosticsService));
			}

			_Modules = new HashSet<IAddInModuleDescription>();
			_WebServicesManager = webServicesManager ?? throw new ArgumentNullException(nameof(webServicesManager));
			_UnityContainer = unityContainer ?? throw new ArgumentNullException(nameof(unityContainer));

			diagnosticsService.RegisterTraceCategory("Addin System", Trace);

			var configurationManager = _UnityContainer.Resolve<IConfigurationManager>();
			// Falls back to creating the add-in section when Open returns null.
			_Configuration = AddinConfigurationSection.Open(configurationManager) ?? AddinConfigurationSection.Create(configurationManager);
		}

		/// <summary>
		///     Ensures that an instance of the addin is present.
		/// </summary>
		/// <typeparam name="T">The addin to ensure.</typeparam>
		public void EnsureAddInIsPresent<T>() where T : IAddIn
		{
			var type = typeof(T);
			// Presence is checked by full type name, so calling this again for the same type adds
			// no second reference.
			if (!_Configuration.AddIns.Contains(type.FullName))
			{
				_Configuration.AddIns.Add(new AddInReferenceElement(typeof(T)));
			}
		}

		public IEnumerable<IAddInModuleDescription> GetModuleInfo<T>()
		{
			// Compares types exactly: a module that publishes an interface derived from T is not
			// returned.
			return _Modules.Where(module => module.PublishedInterface == typeof(T));
		}

		public object Activate(SerializableConfigurationElement reference)
		{
			if (reference == null)
			{
				throw new ArgumentNullException(nameof(reference));
			}

			var module = GetMetaInformation(reference);
			var addin = module.Activate(reference);

			// BuildUp lets the container inject dependencies into an instance that the module
			// created, since the container did not construct it.
			return _UnityContainer.BuildUp(addin.GetType(), addin);
		}

		public void LoadAddIns()
		{
			var modulesWithConfiguration = new List<IAddInModuleDescription>();

			foreach (AddInReferenceElement referenceElement in _Configuration.AddIns)
			{
				// References whose type cannot be resolved are skipped without a trace.
				var type = Type.GetType(referenceElement.AssemblyQualifiedTypeName);
				if (type == null)
				{
					continue;
				}

				// Skips types that already have a loaded instance, so a second LoadAddIns call
				// only adds newly configured add-ins.
				if (_Addins.Any(entry => entry.GetType() == type))
				{
					continue;
				}

				// Registering under the assembly-qualified name lets several IAddIn
				// implementations coexist, and the named Resolve below then picks this one.
				_UnityContainer.RegisterType(typeof(IAddIn), type, referenceElement.AssemblyQualifiedTypeName);

				var addInInstance = _UnityContainer.Resolve<IAddIn>(referenceElement.AssemblyQualifiedTypeName);
				if (addInInstance == null)
				{
					continue;
				}

				try
				{
					// If enumerating the modules throws, nothing from this add-in reaches either
					// collection and the warning below is traced instead.
					var modules = addInInstance.Modules.Execute();
					_Modules.AddRange(modules);
					modulesWithConfiguration.AddRange(modules.Where(module => module.ConfigurationType != null));

					_Addins.Add(addInInstance);
				}
				catch (Exception ex)
				{
					Trace.Warning(2014, "Failed to initialize addin {0}. {1}", addInInstance.Name, ex);
				}
			}

			// Only modules loaded in this call that have a configuration type are used here. Their
			// configuration types become known to the web services and are registered with the
			// configuration system under the module Id.
			_WebServicesManager.RegisterKnownTypes(modulesWithConfiguration.Select(description => description.ConfigurationType));

			modulesWithConfiguration.ForEach(description =>
			{
				ConfigurationKnownTypes.RegisterConfigurationElementType(description.Id, description.ConfigurationType);
			});

			// Every collected module gets its dependencies injected, including modules from
			// earlier calls.
			_Modules.Foreach((description) =>
			{
				_UnityContainer.BuildUp(description.GetType(), description);
			});
		}

		public void InitializeAddIns()
		{
			// Add-ins are initialized before their modules.
			_Addins.Foreach(addin => addin.Initialize());
			_Modules.Foreach(description => description.Initialize());
		}

		public IAddInModuleDescription GetMetaInformation(SerializableConfigurationElement configurationElement)
		{
			if (configurationElement == null)
			{
				throw new ArgumentNullException(nameof(configurationElement));
			}
			
			// Matches the element's exact runtime type. When several modules match, the first one
			// the set yields is used, and that order is not defined.
			var module = _Modules.Where(m => m.ConfigurationType == configurationElement.GetType()).FirstOrDefault();
			if (module == null)
			{
				throw new ArgumentException($"Addin reference {configurationElement.GetType().FullName} could not be resolved.", nameof(configurationElement));
			}
			return module;
		}
	}
}
