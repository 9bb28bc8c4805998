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
