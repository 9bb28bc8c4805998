/*
 * Removes the legacy licensing section from the XML configuration text when upgrading from a
 * version below 13.0.19068. It first looks for the section registration under
 * configuration/configSections whose type names LicenseSettings in Brarebex.EvdaDor.Common,
 * whatever assembly version follows. If there is no such registration, the text is returned
 * unchanged. Otherwise it removes the registration and then the matching configuration element, if
 * present, and saves the document through a Utf8StringWriter.
 */
using System;
using System.Text;
using System.Xml;

using Brarebex.EvdaDor.Configuration.Deployment;

using InvalidOperationException = System.InvalidOperationException;

namespace Portal.Code.Upgrades
{
    internal class RemoveLegacyLicenseSectionUpgrade : UpgradeConfiguration
    {
        public RemoveLegacyLicenseSectionUpgrade(ConfigurationFileUpdateInstaller installer)
            : base(installer)
        {
        }

        public override bool IsApplicable(Version previousVersion)
        {
            // Version 13.0.19067 qualifies, while 13.0.19068 and later do not.
            return previousVersion < new Version(13, 0, 19068);
        }

        public override string ExecuteUpgradeRaw(string content)
        {
            var document = new XmlDocument();
            document.LoadXml(content);

            // Matches only the registration whose type names LicenseSettings in
            // Brarebex.EvdaDor.Common, whatever assembly version follows the comma.
            var node = document.SelectSingleNode(
                               "configuration/configSections/section[@name='brarebex.evdador.licensing' and starts-with(@type, 'Brarebex.EvdaDor.Licensing.LicenseSettings, Brarebex.EvdaDor.Common,')]");

            if (node == null)
            {
                // Element not found, nothing to do here - this is already up to date.
                return content;
            }

            node.ParentNode?.RemoveChild(node);
            
            // The element is only looked for after a matching registration was removed. A
            // licensing element with no such registration stays in place.
            var entry = document.SelectSingleNode("configuration/brarebex.evdador.licensing");
            if (entry != null)
            {
                entry.ParentNode?.RemoveChild(entry);
            }

            var result = new StringBuilder();
            document.Save(new Utf8StringWriter(result));

            return result.ToString();
        }
    }
}
