/*
 * Tests the portal installer's raw text upgrade of an older portal configuration; the
 * PreviousVersion install parameter chooses which steps run. A nested subclass sets that parameter
 * and exposes the protected upgrade method. Two tests feed it an inline configuration and check,
 * for 11.1 and 13.1, whether the licensing section is dropped, the storage section type moved and
 * the filter actions converted. The third upgrades a shipped 10.0 file, writes the result to a
 * temporary file and reads it back through the content filter configuration classes.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Brarebex.EvdaDor.Configuration;
using Portal.Code;
using Xunit;

namespace Security.Tests.Portal
{
    /// <summary>
    /// The portal installer's text upgrades of a WebPortal.config written by an earlier version.
    /// </summary>
    public class PortalInstallerTests
    {
        /// <summary>
        /// RunInstaller(false) keeps installer tooling from running this subclass when the assembly
        /// is installed.
        /// </summary>
        [RunInstaller(false)]
        private sealed class UpgradingPortalInstaller : PortalInstaller
        {
            public UpgradingPortalInstaller(string previousVersion)
            {
                // A new InstallContext provides the parameter dictionary the upgrade reads the
                // previous version from.
                Context = new InstallContext();
                Context.Parameters["PreviousVersion"] = previousVersion;
            }

            /// <summary>
            /// Passes the whole configuration text to the protected raw upgrade and returns the
            /// upgraded text.
            /// </summary>
            public string Upgrade(string content) => UpgradeConfigurationRaw(content);
        }

        /// <summary>
        /// Holds a licensing section and its declaration, a storage section typed in the portal
        /// assembly, and four filter entries: two in the flat action and ignoreOnTrustedMails form,
        /// two with untrusted-mail actions that differ only in autoApprovalThreshold.
        /// </summary>
        private const string Config11 =
            "<configuration>" +
            "<configSections>" +
            "<section name=\"brarebex.evdador.licensing\" type=\"Brarebex.EvdaDor.Licencing.LicenseSettings, Brarebex.EvdaDor.Common, Version=12.0.0.0\" />" +
            "<section name=\"storage\" type=\"Portal.Code.StorageServiceConfigurationSection, Portal\" />" +
            "</configSections>" +
            "<brarebex.evdador.licensing key=\"x\" />" +
            "<brarebex.evdador.contentfilter><actions><smtpContentFilterActions /></actions><contentFilters><set name=\"Default\"><filterEntries>" +
            "<filter index=\"0\" action=\"UploadToWebPortal\" ignoreOnTrustedMails=\"true\" />" +
            "<filter index=\"1\" action=\"Reject\" ignoreOnTrustedMails=\"false\" />" +
            "<filter index=\"2\"><actionForUntrustedMails action=\"Allow\" keepAttachmentOnWebPortal=\"true\" requireAdministrativeApproval=\"true\" autoApprovalThreshold=\"1.00:00:00\" /></filter>" +
            "<filter index=\"3\"><actionForUntrustedMails action=\"Allow\" keepAttachmentOnWebPortal=\"true\" requireAdministrativeApproval=\"true\" autoApprovalThreshold=\"2.00:00:00\" /></filter>" +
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
            // The flat attributes are gone from the first entry, replaced by a fallback and by
            // action names.
            Assert.Null(filter.Attribute("action"));
            Assert.Null(filter.Attribute("ignoreOnTrustedMails"));
            Assert.Equal("DecideByActionForUntrustedMails", filter.Attribute("actionOnWebPortalMailsFallback")?.Value);
            // The converted actions are written as smtpAction elements in the content filter
            // section.
            Assert.NotEmpty(upgraded.Root.Descendants("smtpAction"));

            // "false" filters trusted mails with the entry's own action; actions that differ only in their threshold stay apart.
            var entries = upgraded.XPathSelectElements("//contentFilters/set/filterEntries/filter").ToList();
            // ToDictionary throws on a repeated name, so this line also requires every generated
            // action name to be unique.
            var actions = upgraded.Root.Descendants("smtpAction").ToDictionary(a => a.Attribute("name").Value);
            // Entry 1 had ignoreOnTrustedMails set to false, so its trusted-mail action is its own
            // Reject.
            Assert.Equal("Reject", actions[entries[1].Attribute("actionNameForTrustedMails").Value].Attribute("actionType").Value);
            // Entries 2 and 3 point to separate actions keeping 1 and 2 days; had they been
            // merged, both would read the same threshold.
            Assert.Equal(new[] { "1.00:00:00", "2.00:00:00" }, entries.Skip(2).Take(2).Select(e => actions[e.Attribute("actionNameForUntrustedMails").Value].Attribute("autoApprovalThreshold").Value));
        }

        [Fact]
        public void UpgradeFrom13KeepsTheLicenceSection()
        {
            // The same input upgraded from 13.1 keeps the licensing element.
            var upgraded = XDocument.Parse(new UpgradingPortalInstaller("13.1").Upgrade(Config11));

            Assert.NotNull(upgraded.XPathSelectElement("configuration/brarebex.evdador.licensing"));
        }

        [Fact]
        public void UpgradeFrom10GivesTheContentFilterSectionTheConfigurationClassesRead()
        {
            // A uniquely named temporary file, so the upgraded text can be opened by a file-based
            // configuration manager.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".config");
            // The 10.0 source is WebPortal.10.0.config in the Portal folder under the test output
            // directory.
            File.WriteAllText(path, new UpgradingPortalInstaller("10.0").Upgrade(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Portal", "WebPortal.10.0.config"))));
            try
            {
                var configuration = new Brarebex.Configuration.ConfigurationManager(path, true, false);
                // The licensing section is gone after an upgrade from 10.0 as well.
                Assert.Null(configuration.GetSection<ConfigurationSection>("brarebex.evdador.licensing"));

                var section = ContentFilterConfigurationSection.Open(configuration);
                // Entries are ordered by index, because the checks below compare them by position.
                var entries = section.ContentFilters.Single().FilterEntries.OrderBy(e => e.Index).ToList();
                // First the entry for encrypted archives the set's handling asks for, then the old entries with their names.
                Assert.Equal(new[] { "", "Entry 0", "Entry 1" }, entries.Select(e => e.Name));
                // Each entry's content types are joined with spaces; entry 0 is the added entry
                // for encrypted or unprocessable archives.
                Assert.Equal(new[] { "application/zip-encrypted application/unprocessable+archive", "application/msword application/macroenabled-msword", "video/avi video/mpeg" },
                             entries.Select(e => string.Join(" ", e.Conditions.Single().ContentTypes.Select(c => c.Value))));
                Assert.Equal("*.doc", entries[1].Conditions.Single().FileName);
                // The size limit of the old second entry, 1000000, is carried over unchanged.
                Assert.Equal(1000000, entries[2].Conditions.Single().MaximumSize);
                Assert.Equal(new[] { "Reject entire email if it contains encrypted or unprocessable ZIP archives", "Allow attachment", "Allow attachment" }, entries.Select(e => e.ActionOnTrustedMails));
                Assert.Equal(new[] { "Reject entire email if it contains encrypted or unprocessable ZIP archives", "Allow attachment, upload file to Web Portal and lock with auto-approval and notification", "Reject entire mail" },
                             entries.Select(e => e.ActionOnUntrustedMails));

                // Each name an entry holds is an action: the locked upload keeps the file on the portal until approved,
                // as the content filter reads it.
                var actions = section.Actions.SmtpContentFilterActions.ToDictionary(a => a.Name);
                // A dictionary lookup throws if an entry names an action that does not exist, so
                // these lines also check that every name resolves.
                Assert.Equal(new[] { "Reject", "Allow", "Allow" }, entries.Select(e => actions[e.ActionOnTrustedMails].ActionType.ToString()));
                Assert.Equal(new[] { "Reject", "Allow", "Reject" }, entries.Select(e => actions[e.ActionOnUntrustedMails].ActionType.ToString()));
                // Convert turns the configured action into the form the content filter works with,
                // whose flags and threshold are checked next.
                var locked = actions[entries[1].ActionOnUntrustedMails].Convert();
                Assert.True(locked.KeepAttachmentOnWebPortal && locked.RequireAdministrativeApproval && locked.SendAdministrativeNotification);
                Assert.Equal(TimeSpan.FromDays(1), locked.AutoApproveThreshold);
            }
            finally
            {
                // The temporary file is deleted whatever the outcome.
                File.Delete(path);
            }
        }
    }
}
