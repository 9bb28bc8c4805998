/*
 * Rewrites a configuration XML string during upgrade from a bounded range of earlier versions.
 * Within the first smtpContentFilterActions element, actions typed
 * ReplaceDangerousFileTypeAttachments become None with keepAttachmentOnWebPortal set to true.
 * actionType attributes that don't parse as the enum are removed.
 */
using System;
using System.Linq;
using System.Xml.Linq;

using Brarebex.EvdaDor.Configuration.Deployment;
using Brarebex.EvdaDor.MailValidation;
using Brarebex.EvdaDor.ServiceConfiguration;

namespace Portal.Code.Upgrades
{
    internal class UpgradeSmtpContentFilterActionType : UpgradeConfiguration
    {
        public UpgradeSmtpContentFilterActionType(ConfigurationFileUpdateInstaller installer)
            : base(installer) { }

        public override bool IsApplicable(Version previousVersion)
        {
            // The lower bound is exclusive and the upper inclusive, so 11.2 itself is skipped
            // while 12.0.17053.5 is upgraded.
            return previousVersion > new Version(11, 2) && previousVersion <= new Version(12, 0, 17053, 5);
        }

        public override string ExecuteUpgradeRaw(string content)
        {
            var document = XDocument.Parse(content);
            if (document.Root == null)
            {
                // Returning the input text unchanged avoids reserializing a document that needs no
                // rewrite.
                return content;
            }

            var smtpActions = document.Root.Descendants("smtpContentFilterActions").FirstOrDefault();
            if (smtpActions == null)
            {
                return content;
            }

            // Descendants visits smtpAction elements at any depth, but only under the first
            // matching section.
            foreach (var smtpAction in smtpActions.Descendants("smtpAction"))
            {
                var actionType = smtpAction.Attribute("actionType");
                if (actionType != null)
                {
                    if (Enum.TryParse(actionType.Value, out SmtpContentFilterActionType value))
                    {
                        if (value == SmtpContentFilterActionType.ReplaceDangerousFileTypeAttachments)
                        {
                            smtpAction.SetAttributeValue("actionType", SmtpContentFilterActionType.None);
                            smtpAction.SetAttributeValue("keepAttachmentOnWebPortal", true);
                        }
                    }
                    else
                    {
                        // Only present but unparsable attributes are removed; actions without
                        // actionType stay untouched.
                        actionType.Remove();
                    }
                }
            }

            // XDocument.ToString omits any XML declaration the input had.
            return document.ToString();
        }
    }
}
