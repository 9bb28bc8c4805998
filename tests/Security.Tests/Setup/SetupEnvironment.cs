using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Brarebex.EvdaDor.Setup.Portal;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Security.Tests.Setup
{
    /// <summary>
    /// The Burn engine stand-in for a copy of the sample bundle description, with the IIS configuration of stubs/windir.
    /// </summary>
    internal static class SetupEnvironment
    {
        /// <summary>
        /// Runs a test of the setup in an application domain of its own. Under Mono a setup type that needs WPF
        /// (Bootstrapper, the views) fails to load, and stays failed in its domain together with the types that hold
        /// it (InstallationModel); tests that scan every loaded assembly (Web API's controller discovery) would fail
        /// on them and break them for these tests. The setup tests run in the database collection, one after the other
        /// with the certificate tests: run beside these domains, the certificate service test failed in 3 of 5 runs
        /// (an imported private key lost, a store not loaded); the cause in Mono was not found.
        /// </summary>
        public static void Run(CrossAppDomainDelegate test)
        {
            var domain = AppDomain.CreateDomain("Setup", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.SetData("test", test);
                domain.DoCallBack(RunInDomain);
                // xunit's assertion exceptions cannot cross domains: a failure comes back as its text.
                if (domain.GetData("failure") is string failure)
                {
                    throw new Xunit.Sdk.XunitException(failure);
                }
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void RunInDomain()
        {
            try
            {
                ((CrossAppDomainDelegate)AppDomain.CurrentDomain.GetData("test"))();
            }
            catch (Exception e)
            {
                AppDomain.CurrentDomain.SetData("failure", e.ToString());
            }
        }

        public static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs"));

        public static Engine CreateEngine(out string folder)
        {
            Environment.SetEnvironmentVariable("windir", Path.Combine(Stubs, "windir"));
            folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "setup-" + Guid.NewGuid().ToString("N"))).FullName;
            File.Copy(Path.Combine(Stubs, "BootstrapperCore", "Bundle.xml"), Path.Combine(folder, "Bundle.xml"));
            return new Engine(Path.Combine(folder, "Bundle.xml"), Path.Combine(folder, "Bundle.log"));
        }

        /// <summary>
        /// xunit runs the tests from shadow copies, one folder for each assembly: the helpers 002 and 019 and what they
        /// load go beside the setup's copy, where Win64ProxyProcess looks for them, as in the bundle's payload.
        /// </summary>
        public static void PlaceHelpers()
        {
            foreach (var file in new[] { "IISDetection.exe", "Microsoft.Web.Administration.dll", "WindowsFeatureCheck.exe", "System.Management.Automation.dll", "WindowsFeatures.txt" })
            {
                string target = Win64ProxyProcess.GetProcessPath(file);
                if (target != Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file))
                {
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), target, true);
                }
            }
        }

        /// <summary>
        /// The model's constructor takes the Bootstrapper, whose type Mono cannot load (its View is a WPF Window):
        /// the model is made without it, holding the engine it would take from the Bootstrapper.
        /// </summary>
        public static InstallationModel CreateModel(out string folder)
        {
            var model = (InstallationModel)FormatterServices.GetUninitializedObject(typeof(InstallationModel));
            typeof(InstallationModel).GetField("<Engine>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(model, CreateEngine(out folder));
            return model;
        }
    }
}
