using System;
using System.IO;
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
    }
}
