/*
 * Adds three default SMTP content filter actions (allow, remove and reject) to the XML
 * configuration text when upgrading from a version below 11.2. It parses the text and returns it
 * unchanged if there is no root or if any smtpAction element already exists anywhere, so running
 * it a second time adds nothing. Otherwise it finds or creates, in order, the configSections
 * element, the content filter section with its section registration, the actions element and the
 * smtpContentFilterActions element. It appends the three actions to the last of these and
 * serializes the document back to a string.
 */
using System;
using System.Linq;
using System.Xml.Linq;

using Brarebex.EvdaDor.Configuration.Deployment;
using Brarebex.EvdaDor.MailValidation;
using Brarebex.EvdaDor.ServiceConfiguration;

namespace Portal.Code.Upgrades
{
    internal class CreateDefaultContentFilterActions : UpgradeConfiguration
    {
        public CreateDefaultContentFilterActions(ConfigurationFileUpdateInstaller installer)
            : base(installer)
        {
        }

        public override bool IsApplicable(Version previousVersion)
        {
            // Only versions strictly below 11.2 qualify: 11.1.9 does, while 11.2.0 does not,
            // because a Version with build 0 sorts after one whose build is undefined.
            return previousVersion < new Version(11, 2);
        }

        public override string ExecuteUpgradeRaw(string content)
        {
            // Load content
            var configurationDocument = XDocument.Parse(content);

            if (configurationDocument.Root == null)
            {
                return content;
            }

            // Any smtpAction, at any depth, counts as proof that actions are already configured,
            // and the whole upgrade is skipped.
            if (configurationDocument.Root.Descendants("smtpAction").Any())
            {
                return content;
            }

            // Get configSections node
            var configSections = configurationDocument.Root.Descendants("configSections").FirstOrDefault();
            if (configSections == null)
            {
                configSections = new XElement("configSections");
                // AddFirst keeps configSections as the first child of the root, which .NET
                // configuration files require.
                configurationDocument.Root.AddFirst(configSections);
            }

            // Get contentFilter node
            var contentFilter = configurationDocument.Root.Descendants("brarebex.evdador.contentfilter").FirstOrDefault();
            if (contentFilter == null)
            {
                contentFilter = new XElement("brarebex.evdador.contentfilter");
                // The new section element goes at the end of the root, after every existing
                // section.
                configurationDocument.Root.Add(contentFilter);

                // Add config section node if it does not exist
                if (!configSections.Descendants("section").Any(x => string.Equals(x.Attribute("name")?.Value, "brarebex.evdador.contentfilter")))
                {
                    // The registration is only checked and added when the section element itself
                    // had to be created; an existing section element is left as it is.
                    var node = new XElement("section");
                    node.SetAttributeValue("name", "brarebex.evdador.contentfilter");
                    node.SetAttributeValue("type", "Brarebex.EvdaDor.Configuration.ContentFilterConfigurationSection, Brarebex.EvdaDor.Common");
                    configSections.Add(node);
                }
            }

            // Get actions node
            var actions = contentFilter.Descendants("actions").FirstOrDefault();
            if (actions == null)
            {
                actions = new XElement("actions");
                contentFilter.Add(actions);
            }

            // Get smtpAction node
            var smtpActions = actions.Descendants("smtpContentFilterActions").FirstOrDefault();
            if (smtpActions == null)
            {
                smtpActions = new XElement("smtpContentFilterActions");
                actions.Add(smtpActions);
            }

            // These names match what UpgradeContentFilterActions.CreateActionName builds for plain
            // Allow, Remove and Reject actions. An action converted later with the same settings
            // therefore reuses these entries instead of adding a copy.
            smtpActions.Add(CreateSmtpContentFilterAction("Allow attachment", SmtpContentFilterActionType.Allow));
            smtpActions.Add(CreateSmtpContentFilterAction("Remove attachment", SmtpContentFilterActionType.Remove));
            smtpActions.Add(CreateSmtpContentFilterAction("Reject entire mail", SmtpContentFilterActionType.Reject));

            // XDocument.ToString writes no XML declaration, so any declaration in the input is not
            // written back.
            return configurationDocument.ToString();
        }

        private static XElement CreateSmtpContentFilterAction(string name, SmtpContentFilterActionType type)
        {
            var smtpContentFilterNode = new XElement("smtpAction");
            smtpContentFilterNode.SetAttributeValue("name", name);
            // The enum value is stored as its member name, for example "Reject".
            smtpContentFilterNode.SetAttributeValue("actionType", type);
            return smtpContentFilterNode;
        }
    }
}
