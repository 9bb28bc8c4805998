/*
 * Runs the two Win64ProxyProcess enumerations through SetupEnvironment after the helpers are
 * placed, and checks the IIS sites and Windows features they return.
 */
using System.IO;
using System.Linq;
using Brarebex.EvdaDor.Setup.Portal;
using Xunit;

namespace Security.Tests.Setup
{
    [Collection(SqlServer.SqlServerCollection.Name)]
    public class Win64ProxyProcessTests
    {
        [Fact]
        public void EnumerateIisWebsitesGetsTheSitesOf002OverIpc() => SetupEnvironment.Run(EnumerateIisWebsites);

        private static void EnumerateIisWebsites()
        {
            var engine = SetupEnvironment.CreateEngine(out string folder);
            SetupEnvironment.PlaceHelpers();

            var sites = Win64ProxyProcess.EnumerateIisWebsitesAsync(engine).Result;

            // Each site is flattened to "name:id:ssl" so the whole list, order included, is
            // compared at once.
            Assert.Equal(new[] { "Default Web Site:1:True", "Intranet:2:False" }, sites.Select(s => $"{s.Name}:{s.Id}:{s.IsSslEnabled}"));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void EnumerateWindowsFeaturesGetsTheFeaturesOf019() => SetupEnvironment.Run(EnumerateWindowsFeatures);

        private static void EnumerateWindowsFeatures()
        {
            SetupEnvironment.PlaceHelpers();

            var features = Win64ProxyProcess.EnumerateWindowsFeaturesAsync().Result;

            // Only the features not installed are listed, in the order returned; an installed one
            // is checked through the name indexer.
            Assert.Equal(new[] { "Web-ISAPI-Ext", "Web-ISAPI-Filter", "Web-Dyn-Compression", "Web-Asp-Net45", "Web-Net-Ext45", "NET-Framework-45-ASPNET" },
                features.Where(f => !f.IsInstalled).Select(f => f.Name));
            Assert.True(features["Web-Mgmt-Tools"].IsInstalled);
        }
    }
}
