/*
 * For versions below 11.2, moves the matching attributes of each content filter into a new
 * conditions/condition element with index 0. The fileName, minimumSize and maximumSize attributes
 * move onto the condition as they are. The single contentType attribute becomes one or more
 * contentType children of a contentTypes element, with the combined legacy types mapped to current
 * ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

using Brarebex.Collections.Generic;
using Brarebex.EvdaDor.Configuration.Deployment;

namespace Portal.Code.Upgrades
{
    internal class UpgradeContentFilterConditions : UpgradeConfiguration
    {
        public UpgradeContentFilterConditions(ConfigurationFileUpdateInstaller installer)
            : base(installer)
        {
        }

        public override bool IsApplicable(Version previousVersion)
        {
            return previousVersion < new Version(11, 2);
        }

        public override string ExecuteUpgradeRaw(string content)
        {
            var configurationDocument = XDocument.Parse(content);

            foreach (var entry in configurationDocument.Root.XPathSelectElements(
                "//contentFilters/set/filterEntries/filter"))
            {
                var conditionsNode = new XElement("conditions");
                // A new conditions element is added to every matched filter, whether or not the
                // filter has any of the attributes below.
                entry.Add(conditionsNode);

                var conditionNode = new XElement("condition");
                conditionsNode.Add(conditionNode);

                conditionNode.Add(new XAttribute("index", 0));

                var contentTypesNode = new XElement("contentTypes");
                conditionNode.Add(contentTypesNode);

                var sizeProperties = new[] { "fileName", "minimumSize", "maximumSize" };
                foreach (var sizeProperty in sizeProperties)
                {
                    // Removing the attribute before adding it moves it from the filter to the
                    // condition, instead of leaving a copy on the filter.
                    var attribute = entry.Attribute(sizeProperty);
                    if (attribute != null)
                    {
                        attribute.Remove();
                        conditionNode.Add(attribute);
                    }
                }

                var contentTypeAttribute = entry.Attribute("contentType");

                if (contentTypeAttribute != null)
                {
                    contentTypeAttribute.Remove();

                    // The set removes duplicate content types before the nodes are created.
                    var contentTypes = new HashSet<string>();

                    switch (contentTypeAttribute.Value)
                    {
                        // One legacy value covers two types, so "video/avi-mpeg" becomes the two
                        // entries "video/avi" and "video/mpeg".
                        case "video/avi-mpeg":
                            contentTypes.AddRange(new[] { "video/avi", "video/mpeg" });
                            break;
                        // Both compressed archive types map to the single type "application/zip".
                        case "application/x-gzip-compressed":
                        case "application/x-zip-compressed":
                            contentTypes.Add("application/zip");
                            break;
                        default:
                            // Any other value is copied unchanged.
                            contentTypes.Add(contentTypeAttribute.Value);
                            break;
                    }

                    foreach (var contentType in CreateContentTypeNodes(contentTypes))
                    {
                        contentTypesNode.Add(contentType);
                    }
                }
            }

            return configurationDocument.ToString();
        }

        private static XElement CreateContentTypeNode(string contentType)
        {
            var contentTypeNode = new XElement("contentType");
            contentTypeNode.SetAttributeValue("value", contentType);
            return contentTypeNode;
        }

        private static IEnumerable<XElement> CreateContentTypeNodes(IEnumerable<string> contentTypes)
        {
            // Select is lazy, so the nodes are only created when the loop above enumerates them.
            return contentTypes.Select(CreateContentTypeNode);
        }
    }
}
