/*
 * Tests that the add-in service loads the add-ins listed in a configuration file, leaves out one
 * whose type cannot be resolved, and wires up the modules of those it loads. The greeter types
 * form a minimal add-in. Its module publishes IGreeter, names GreeterConfiguration as its
 * configuration type and builds a Greeter from it, and Unity injects the Punctuation registered in
 * the test's container. The test calls LoadAddIns and then InitializeAddIns. It then checks lookup
 * by published interface, initialization, known-type registration and activation.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Brarebex.Configuration;
using Brarebex.EvdaDor.Addins;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.WebServices;
using Security.Tests.Diagnostics;
using Unity;
using Xunit;

namespace Security.Tests.Addins
{
    /// <summary>The interface the test add-in's module publishes.</summary>
    public interface IGreeter
    {
        string Greet();
    }

    [Serializable]
    public sealed class GreeterConfiguration : SerializableConfigurationElement
    {
        [ConfigurationProperty("greeting")]
        public string Greeting
        {
            get => (string)this["greeting"];
            set => this["greeting"] = value;
        }
    }

    public sealed class Greeter : IGreeter
    {
        private readonly string _Greeting;

        public Greeter(string greeting)
        {
            _Greeting = greeting;
        }

        /// <summary>Set by Unity when the add-in service builds the module up.</summary>
        [Dependency]
        public Punctuation Punctuation { get; set; }

        /// <summary>
        /// Joins the configured greeting and the injected mark, so "Hello" and "!" give "Hello!". A
        /// Greeter built without Unity has a null Punctuation, and Greet then throws
        /// NullReferenceException.
        /// </summary>
        public string Greet() => _Greeting + Punctuation.Mark;
    }

    public sealed class Punctuation
    {
        public string Mark { get; set; }
    }

    public sealed class GreeterModule : IAddInModuleDescription
    {
        public Guid Id { get; } = new Guid("6a1f0f44-58c4-4d3c-9d0e-3b7c2f1f5a10");
        public Type PublishedInterface => typeof(IGreeter);
        public Type ConfigurationType => typeof(GreeterConfiguration);
        public bool IsInitialized { get; private set; }
        /// <summary>
        /// Casts the element to GreeterConfiguration, so any other element type would throw
        /// InvalidCastException here. The test only reaches this through the service, with a
        /// GreeterConfiguration.
        /// </summary>
        public object Activate(SerializableConfigurationElement configuration) => new Greeter(((GreeterConfiguration)configuration).Greeting);
        public void Initialize() => IsInitialized = true;
    }

    public sealed class GreeterAddIn : IAddIn
    {
        /// <summary>
        /// Static so the test can compare the module the service returns by reference with
        /// Assert.Same. Its IsInitialized flag therefore stays set for the rest of the process once
        /// any test initializes it.
        /// </summary>
        public static readonly GreeterModule Module = new GreeterModule();
        public Guid Id { get; } = new Guid("0c7d1d3e-2f55-4a8b-8a33-5f0e9b6d2c71");
        public string Name => "Greeter";
        public IEnumerable<IAddInModuleDescription> Modules => new[] { Module };
        public void Initialize() { }
    }

    public class AddInServiceTests : IDisposable
    {
        /// <summary>
        /// Takes the place of the web services manager and keeps every type passed to
        /// RegisterKnownTypes, in order and with repeats, so the test can compare the exact list.
        /// </summary>
        private sealed class KnownTypesRecorder : IWebServicesManager
        {
            public readonly List<Type> Types = new List<Type>();
            public void RegisterKnownTypes(IEnumerable<Type> types) => Types.AddRange(types);
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own temporary file,
        /// which Dispose removes afterwards.
        /// </summary>
        private readonly string _ConfigurationFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");

        public void Dispose()
        {
            File.Delete(_ConfigurationFile);
        }

        [Fact]
        public void AddInsNamedByTheConfigurationAreLoadedAndTheirModulesActivated()
        {
            // The addIns list first names a type in an assembly called Missing, which cannot be
            // resolved. It then names GreeterAddIn by its full name and its assembly-qualified
            // type.
            File.WriteAllText(_ConfigurationFile,
                "<configuration><configSections><section name=\"brarebex.evdador.addins\" type=\"" + typeof(AddinConfigurationSection).AssemblyQualifiedName + "\" /></configSections>" +
                "<brarebex.evdador.addins><addIns><add name=\"Missing\" type=\"Missing.AddIn, Missing\" /><add name=\"" + typeof(GreeterAddIn).FullName + "\" type=\"" + typeof(GreeterAddIn).AssemblyQualifiedName + "\" /></addIns></brarebex.evdador.addins></configuration>");
            var container = new UnityContainer();
            container.RegisterInstance<IConfigurationManager>(new MappedConfigurationManager
            {
                Configuration = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = _ConfigurationFile }, ConfigurationUserLevel.None)
            });
            // This is the instance whose Mark "!" ends the greeting the test expects, set on the
            // Greeter through its Dependency property.
            container.RegisterInstance(new Punctuation { Mark = "!" });
            var webServices = new KnownTypesRecorder();
            var service = new AddInService(new DiagnosticsService(new DiagnosticsTestEnvironment(string.Empty).ConfigurationManager), webServices, container);

            // An add-in whose type cannot be found is left out; the others still load.
            service.LoadAddIns();
            service.InitializeAddIns();

            Assert.Same(GreeterAddIn.Module, service.GetModuleInfo<IGreeter>().Single());
            Assert.True(GreeterAddIn.Module.IsInitialized);
            // Exactly one known type is expected: the configuration type of the one module that
            // loaded.
            Assert.Equal(new[] { typeof(GreeterConfiguration) }, webServices.Types);
            var greeter = (IGreeter)service.Activate(new GreeterConfiguration { Greeting = "Hello" });
            Assert.Equal("Hello!", greeter.Greet());

            // A configuration element no loaded module is for cannot be activated.
            Assert.Throws<ArgumentException>(() => service.Activate(new UnknownConfiguration()));
        }

        private sealed class UnknownConfiguration : SerializableConfigurationElement
        {
        }
    }
}
