// Stand-in for the product and component installations of WiX DTF (Microsoft.Deployment.WindowsInstaller). Without
// msi.dll, what Windows Installer has registered is read from the registry keys below (Mono keeps its registry in
// files): the product codes of an upgrade code as value names, a component's path by product code.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

namespace Microsoft.Deployment.WindowsInstaller
{
    public enum InstallState { Absent = 2, Local = 3 }

    public class ProductInstallation
    {
        private const string InstallerKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\";

        public ProductInstallation(string productCode)
        {
            ProductCode = productCode;
        }

        public string ProductCode { get; }

        public bool IsInstalled => Registry.LocalMachine.OpenSubKey(InstallerKey + @"Products\" + ProductCode) != null;

        public static IEnumerable<ProductInstallation> GetRelatedProducts(string upgradeCode)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(InstallerKey + @"UpgradeCodes\" + upgradeCode))
            {
                return (key?.GetValueNames() ?? new string[0]).Select(code => new ProductInstallation(code)).ToList();
            }
        }
    }

    public class ComponentInstallation
    {
        public ComponentInstallation(string componentCode, string productCode)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\Components\" + componentCode))
            {
                Path = key?.GetValue(productCode) as string;
            }
        }

        public string Path { get; }

        public InstallState State => Path == null ? InstallState.Absent : InstallState.Local;
    }
}
