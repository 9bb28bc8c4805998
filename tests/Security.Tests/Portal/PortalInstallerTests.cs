using System.ComponentModel;
using System.Configuration.Install;
using System.Xml.Linq;
using System.Xml.XPath;
using Portal.Code;
using Xunit;

namespace Security.Tests.Portal
{
    /// <summary>
    /// The portal installer's text upgrades of a WebPortal.config written by an earlier version.
    /// </summary>
    public class PortalInstallerTests
    {
        [RunInstaller(false)]
        private sealed class UpgradingPortalInstaller : PortalInstaller
        {
            public UpgradingPortalInstaller(string previousVersion)
            {
                Context = new InstallContext();
                Context.Parameters["PreviousVersion"] = previousVersion;
            }

            public string Upgrade(string content) => UpgradeConfigurationRaw(content);
        }

        private const string Config11 =
            "<configuration>" +
            "<configSections>" +
            "<section name=\"brarebex.evdador.licensing\" type=\"Brarebex.EvdaDor.Licencing.LicenseSettings, Brarebex.EvdaDor.Common, Version=12.0.0.0\" />" +
            "<section name=\"storage\" type=\"Portal.Code.StorageServiceConfigurationSection, Portal\" />" +
            "</configSections>" +
            "<brarebex.evdador.licensing key=\"x\" />" +
            "<brarebex.evdador.contentfilter><actions><smtpContentFilterActions /></actions><contentFilters><set name=\"Default\"><filterEntries>" +
            "<filter index=\"0\" action=\"UploadToWebPortal\" ignoreOnTrustedMails=\"true\" />" +
            "</filterEntries></set></contentFilters></brarebex.evdador.contentfilter>" +
            "</configuration>";

        [Fact]
        public void UpgradeFrom11RemovesTheLicenceSectionMovesTypesAndConvertsFilterActions()
        {
            var upgraded = XDocument.Parse(new UpgradingPortalInstaller("11.1").Upgrade(Config11));

            Assert.Null(upgraded.XPathSelectElement("configuration/brarebex.evdador.licensing"));
            Assert.Null(upgraded.XPathSelectElement("configuration/configSections/section[@name='brarebex.evdador.licensing']"));
            Assert.Equal("Brarebex.EvdaDor.Portal.StorageServiceConfigurationSection, Brarebex.EvdaDor.Portal.Common",
                upgraded.XPathSelectElement("configuration/configSections/section[@name='storage']").Attribute("type").Value);

            var filter = upgraded.XPathSelectElement("//contentFilters/set/filterEntries/filter");
            Assert.Null(filter.Attribute("action"));
            Assert.Null(filter.Attribute("ignoreOnTrustedMails"));
            Assert.Equal("DecideByActionForUntrustedMails", filter.Attribute("actionOnWebPortalMailsFallback")?.Value);
            Assert.NotEmpty(upgraded.Root.Descendants("smtpAction"));
        }

        [Fact]
        public void UpgradeFrom13KeepsTheLicenceSection()
        {
            var upgraded = XDocument.Parse(new UpgradingPortalInstaller("13.1").Upgrade(Config11));

            Assert.NotNull(upgraded.XPathSelectElement("configuration/brarebex.evdador.licensing"));
        }
    }
}
