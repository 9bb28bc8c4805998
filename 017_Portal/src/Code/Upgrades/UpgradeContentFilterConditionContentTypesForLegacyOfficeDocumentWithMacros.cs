/*
 * For versions below 12.3.18286, adds the macro-enabled Office content type next to each legacy
 * Office content type used in a filter condition. It walks every condition under
 * contentFilters/set/filterEntries/filter/conditions and every contentTypes element inside it. For
 * each of the three Excel, PowerPoint and Word pairs, it appends the macro-enabled value when the
 * legacy value is listed and the macro-enabled one is not.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

using InfiniTec.Collection.Generic;

using Brarebex.EvdaDor.Configuration.Deployment;

namespace Portal.Code.Upgrades
{
    internal class UpgradeContentFilterConditionContentTypesForLegacyOfficeDocumentWithMacros : UpgradeConfiguration
    {
        public UpgradeContentFilterConditionContentTypesForLegacyOfficeDocumentWithMacros(
            ConfigurationFileUpdateInstaller installer)
            : base(installer)
        {
        }

        public override bool IsApplicable(Version previousVersion)
        {
            // Version 12.3.18285 qualifies, while 12.3.18286 does not.
            return previousVersion < new Version(12, 3, 18286);
        }

        public override string ExecuteUpgradeRaw(string content)
        {
            var contentTypesToAdd = new[]
                                    {
                                        ("application/msexcel", "application/macroenabled-msexcel"),
                                        ("application/mspowerpoint", "application/macroenabled-mspowerpoint"),
                                        ("application/msword", "application/macroenabled-msword")
                                    };
            var configurationDocument = XDocument.Parse(content);

            foreach (var node in configurationDocument.Root.XPathSelectElements(
                "//contentFilters/set/filterEntries/filter/conditions/condition"))
            {
                var contentTypeNodes = node.Elements("contentTypes").MaterializeIfRequired();

                // Conditions without contentTypes are skipped. So are contentTypes elements
                // without entries, further below.
                if (contentTypeNodes.IsNullOrEmpty())
                {
                    continue;
                }

                foreach (var contentTypeNode in contentTypeNodes)
                {
                    var contentTypes = contentTypeNode.Elements("contentType").MaterializeIfRequired();

                    if (contentTypes.IsNullOrEmpty())
                    {
                        continue;
                    }

                    foreach (var addition in contentTypesToAdd)
                    {
                        // For example, a list containing "application/msword" but not
                        // "application/macroenabled-msword" gets the macro-enabled entry. A list
                        // that already has both is left unchanged.
                        if (contentTypes.Any(x => string.Equals(x.Attribute("value")?.Value, addition.Item1)) &&
                            !contentTypes.Any(x => string.Equals(x.Attribute("value")?.Value, addition.Item2)))
                        {
                            var newContentTypeNode = new XElement("contentType");
                            newContentTypeNode.SetAttributeValue("value", addition.Item2);
                            // New entries go at the end of the same contentTypes element. The
                            // three pairs do not overlap, so one pass cannot add the same value
                            // twice.
                            contentTypeNode.Add(newContentTypeNode);
                        }
                    }
                }
            }

            return configurationDocument.ToString();
        }
    }
}
