/*
 * Finds the on-disk path of a component belonging to an installed Windows Installer product.
 */
using System;
using Microsoft.Deployment.WindowsInstaller;

namespace Brarebex.EvdaDor.Setup.Portal.ViewModels
{
    public static class ProductExtension
    {
        public static bool TryGetComponentPath(this ProductInstallation product, Guid componentId, out string path)
        {
            ComponentInstallation component = new ComponentInstallation(componentId.ToString("B"), product.ProductCode);
            path = null;

            // Any state other than locally installed returns false and leaves the path null.
            if (component.State != InstallState.Local)
            {
                return false;
            }

            path = component.Path;

            return true;
        }
    }
}
