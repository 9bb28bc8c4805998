/*
 * Turns the legacy action attributes on each content filter into actionForTrustedMails and
 * actionForUntrustedMails child elements, and gives unnamed filters a name. No IsApplicable
 * override appears here, so whether it runs is decided by UpgradeConfiguration. For each filter it
 * first handles ignoreOnTrustedMails, then action, then actionOnTrustedMails, removing each
 * attribute it reads. UpgradeAction maps the legacy action values to SmtpContentFilterActionType,
 * and UpgradeContentFilterActions.Convert later reads the flags it writes.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

using Brarebex.EvdaDor.Configuration.Deployment;
using Brarebex.EvdaDor.MailValidation;
using Brarebex.EvdaDor.ServiceConfiguration;

namespace Portal.Code.Upgrades
{
    internal class UpgradeContentFilterEntryAttributes : UpgradeConfiguration
    {
        public UpgradeContentFilterEntryAttributes(ConfigurationFileUpdateInstaller installer)
            : base(installer)
        {
        }

        public override string ExecuteUpgradeRaw(string content)
        {
            var configurationDocument = XDocument.Parse(content);

            if (configurationDocument.Root == null)
            {
                return content;
            }

            foreach (var entry in configurationDocument.Root.XPathSelectElements(
                "//contentFilters/set/filterEntries/filter"))
            {
                // Order matters here. ignoreOnTrustedMails sets the trusted action first. A later
                // actionOnTrustedMails attribute on the same entry then overwrites it, because
                // both write to the same element.
                var ignoreOnTrustedMailsAttribute = entry.Attribute("ignoreOnTrustedMails");

                if (ignoreOnTrustedMailsAttribute != null)
                {
                    ignoreOnTrustedMailsAttribute.Remove();

                    var actionForTrustedMailsNode = entry.Descendants("actionForTrustedMails").FirstOrDefault();
                    if (actionForTrustedMailsNode == null)
                    {
                        actionForTrustedMailsNode = new XElement("actionForTrustedMails");
                        entry.Add(actionForTrustedMailsNode);
                    }

                    // With "false" the entry filters trusted mails as well, with its own action.
                    var actionAttributeForTrustedMails = entry.Attribute("action");
                    // This branch has to run before the action attribute is removed below, because
                    // it reads that attribute. For example, ignoreOnTrustedMails="false" with
                    // action="Remove" gives the trusted element action Remove. "true", a value
                    // that is not a bool, or a missing action gives Allow.
                    if (bool.TryParse(ignoreOnTrustedMailsAttribute.Value, out bool ignoreOnTrustedMails) && !ignoreOnTrustedMails && actionAttributeForTrustedMails != null)
                    {
                        UpgradeAction(actionAttributeForTrustedMails.Value, actionForTrustedMailsNode);
                    }
                    else
                    {
                        actionForTrustedMailsNode.SetAttributeValue("action", SmtpContentFilterActionType.Allow);
                    }
                }

                var actionAttribute = entry.Attribute("action");

                if (actionAttribute != null)
                {
                    actionAttribute.Remove();

                    var actionForUntrustedMailsNode = entry.Descendants("actionForUntrustedMails").FirstOrDefault();
                    if (actionForUntrustedMailsNode == null)
                    {
                        actionForUntrustedMailsNode = new XElement("actionForUntrustedMails");
                        entry.Add(actionForUntrustedMailsNode);
                    }

                    // The untrusted action always comes from the legacy action attribute.
                    UpgradeAction(actionAttribute.Value, actionForUntrustedMailsNode);
                }

                var actionOnTrustedMailsAttribute = entry.Attribute("actionOnTrustedMails");
                if (actionOnTrustedMailsAttribute != null)
                {
                    actionOnTrustedMailsAttribute.Remove();

                    var actionForTrustedMailsNode = entry.Descendants("actionForTrustedMails").FirstOrDefault();
                    if (actionForTrustedMailsNode == null)
                    {
                        actionForTrustedMailsNode = new XElement("actionForTrustedMails");
                        entry.Add(actionForTrustedMailsNode);
                    }

                    // This is the step that overwrites any trusted action written by the
                    // ignoreOnTrustedMails step above.
                    UpgradeAction(actionOnTrustedMailsAttribute.Value, actionForTrustedMailsNode);
                }

                if (entry.Attribute("name") == null)
                {
                    var indexAttribute = entry.Attribute("index");
                    if (indexAttribute != null)
                    {
                        // For example, a filter with index="3" and no name is named "Entry 3". A
                        // filter without an index stays unnamed.
                        entry.SetAttributeValue("name", "Entry " + indexAttribute.Value);
                    }
                }
            }

            return configurationDocument.ToString();
        }

        /// <summary>
        /// Writes the new form of a legacy action value onto target. LockOnWebPortal becomes Allow
        /// with keepAttachmentOnWebPortal and requireAdministrativeApproval set to true.
        /// UploadToWebPortal becomes Allow with keepAttachmentOnWebPortal set to true. Any other
        /// value keeps its number.
        /// </summary>
        private static void UpgradeAction(string value, XElement target)
        {
            var action = Brarebex.Enum<LegacyContentFilterActionType>.Parse(value);
            if (action == LegacyContentFilterActionType.LockOnWebPortal)
            {
                target.SetAttributeValue("action", SmtpContentFilterActionType.Allow);
                target.SetAttributeValue("keepAttachmentOnWebPortal", true);
                target.SetAttributeValue("requireAdministrativeApproval", true);
                return;
            }

            // The cast keeps the numeric value, so each remaining legacy value becomes the
            // SmtpContentFilterActionType member with the same number.
            var newActionValue = (SmtpContentFilterActionType)action;
            if (newActionValue == SmtpContentFilterActionType.UploadToWebPortal)
            {
                newActionValue = SmtpContentFilterActionType.Allow;
                target.SetAttributeValue("keepAttachmentOnWebPortal", true);
            }

            target.SetAttributeValue("action", newActionValue);
        }
    }
}
