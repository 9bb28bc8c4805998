/*
 * Turns the inline trusted and untrusted actions of each content filter into named smtpAction
 * elements in a shared smtpContentFilterActions list, and makes each filter refer to its action by
 * name. It runs for versions below 11.2 and reads the actionForTrustedMails and
 * actionForUntrustedMails elements that UpgradeContentFilterEntryAttributes writes. For each
 * filter it detaches the inline element, or builds a default Allow element if none exists. Convert
 * then maps it to an smtpAction with a generated name. EnsureUniqueName renames it if that name is
 * taken by an action with other settings, and ExistsAction decides whether to append it or reuse
 * the existing one. Finally the filter gets the action names and a fallback setting.
 */
using System;
using System.Linq;
using System.Xml.Linq;

using Brarebex;
using Brarebex.Collections.Generic;
using Brarebex.EvdaDor.Configuration.Deployment;
using Brarebex.EvdaDor.MailValidation;
using Brarebex.EvdaDor.ServiceConfiguration;

using JetBrains.Annotations;

namespace Portal.Code.Upgrades
{
    internal class UpgradeContentFilterActions : UpgradeConfiguration
    {
        public UpgradeContentFilterActions(ConfigurationFileUpdateInstaller installer)
            : base(installer)
        {
        }

        public override bool IsApplicable(Version previousVersion)
        {
            // Only versions strictly below 11.2 qualify, as in CreateDefaultContentFilterActions.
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

            // Get content filter node
            var contentFilters = configurationDocument.Root.Descendants("contentFilters").FirstOrDefault();
            // Without a contentFilters element there are no filters to convert, so the original
            // text is returned.
            if (contentFilters == null)
            {
                return content;
            }

            // Get actions node
            var actionsNode = contentFilters.Parent?.Descendants("actions").FirstOrDefault();
            // The search covers every descendant of contentFilters' parent, so an existing actions
            // element is reused wherever it sits under that parent. A new one is placed directly
            // after contentFilters as its sibling.
            if (actionsNode == null)
            {
                actionsNode = new XElement("actions");
                contentFilters.AddAfterSelf(actionsNode);
            }

            // Get smtpAction node
            var contentFilterActionsNode = actionsNode.Descendants("smtpContentFilterActions").FirstOrDefault();
            if (contentFilterActionsNode == null)
            {
                contentFilterActionsNode = new XElement("smtpContentFilterActions");
                actionsNode.Add(contentFilterActionsNode);
            }

            // Convert
            foreach (var set in contentFilters.Descendants("set"))
            {
                // Descendants finds filters at any depth inside the set, for example under
                // filterEntries.
                foreach (var entry in set.Descendants("filter"))
                {
                    int.TryParse(entry.Attribute("index")?.Value ?? "-1", out var index);

                    #region Trusted entry

                    #region actionName

                    var actionForTrustedMails = entry.Descendants("actionForTrustedMails").FirstOrDefault();
                    if (actionForTrustedMails != null)
                    {
                        // Detaching removes the inline element from the filter. Convert still
                        // reads its attributes, and LINQ to XML copies them, because attributes
                        // that already have a parent are cloned when added elsewhere.
                        actionForTrustedMails.Remove();
                    }
                    else
                    {
                        // The name "Allow" on this default element is ignored, because Convert
                        // derives the name from the action type and flags.
                        actionForTrustedMails = new XElement("actionForTrustedMails");
                        actionForTrustedMails.SetAttributeValue("name", "Allow"); // Not localizable
                        actionForTrustedMails.SetAttributeValue("action", SmtpContentFilterActionType.Allow);
                    }

                    var converted = Convert(actionForTrustedMails);
                    // After this call the name is either free or held by an action with identical
                    // settings. ExistsAction then adds the action only in the first case. For
                    // example, a second plain Allow filter reuses "Allow attachment" instead of
                    // adding it again.
                    EnsureUniqueName(contentFilterActionsNode, converted);

                    if (!ExistsAction(contentFilterActionsNode, converted))
                    {
                        contentFilterActionsNode.Add(converted);
                    }

                    // From here on the filter refers to the shared action by its possibly suffixed
                    // name, for example "Remove attachment (2)".
                    entry.SetAttributeValue("actionNameForTrustedMails", converted.Attribute("name")?.Value);

                    #endregion actionName

                    #endregion Trusted entry

                    #region Untrusted entry

                    #region actionName

                    var actionForUnTrustedMails = entry.Descendants("actionForUntrustedMails").FirstOrDefault();
                    if (actionForUnTrustedMails != null)
                    {
                        actionForUnTrustedMails.Remove();
                    }
                    else
                    {
                        actionForUnTrustedMails = new XElement("actionForUntrustedMails");
                        actionForUnTrustedMails.SetAttributeValue("name", "Allow"); // Not localizable
                        actionForUnTrustedMails.SetAttributeValue("action", SmtpContentFilterActionType.Allow);
                    }

                    // The untrusted action goes through the same rename-then-add steps, so trusted
                    // and untrusted actions with equal settings share one smtpAction.
                    converted = Convert(actionForUnTrustedMails);
                    EnsureUniqueName(contentFilterActionsNode, converted);
                    if (!ExistsAction(contentFilterActionsNode, converted))
                    {
                        contentFilterActionsNode.Add(converted);
                    }

                    entry.SetAttributeValue("actionNameForUntrustedMails", converted.Attribute("name")?.Value);

                    #endregion actionName

                    #region Fallback decision

                    // Every converted filter gets this fallback, and any value already on the
                    // filter is overwritten.
                    entry.SetAttributeValue(
                        "actionOnWebPortalMailsFallback",
                        WebPortalContentFilterActionFallback.DecideByActionForUntrustedMails);

                    #endregion Fallback decision

                    #endregion Untrusted entry
                }
            }

            return configurationDocument.ToString();
        }

        /// <summary>
        /// Builds a new smtpAction from a legacy inline action element. A missing or unparsable
        /// action attribute becomes Allow, and UploadToWebPortal becomes Allow with
        /// keepAttachmentOnWebPortal set to true. The four optional flags are copied over when
        /// present. For example, action="UploadToWebPortal" gives actionType Allow,
        /// keepAttachmentOnWebPortal true and the name "Allow attachment, upload file to Web
        /// Portal".
        /// </summary>
        [NotNull]
        private static XElement Convert([NotNull] XElement action)
        {
            var smtpAction = new XElement("smtpAction");

            #region ActionType

            var value = action.Attribute("action");
            if (value != null)
            {
                // Enum.TryParse is case-sensitive here, so a value such as "allow" fails and falls
                // through to Allow.
                if (Enum.TryParse(value.Value, out SmtpContentFilterActionType result))
                {
                    if (result == SmtpContentFilterActionType.UploadToWebPortal)
                    {
                        result = SmtpContentFilterActionType.Allow;
                        smtpAction.SetAttributeValue("keepAttachmentOnWebPortal", true);
                    }

                    smtpAction.SetAttributeValue(
                        "actionType",
                        result);
                }
                else
                {
                    smtpAction.SetAttributeValue(
                        "actionType",
                        SmtpContentFilterActionType.Allow);
                }
            }
            else
            {
                smtpAction.SetAttributeValue(
                    "actionType",
                    SmtpContentFilterActionType.Allow);
            }

            #endregion ActionType

            #region Keep attachment on Web Portal

            // UpgradeContentFilterEntryAttributes writes UploadToWebPortal and LockOnWebPortal as Allow with this flag.
            var keepAttachment = action.Attribute("keepAttachmentOnWebPortal");
            // This check is needed because the UploadToWebPortal branch may already have set this
            // attribute, and adding a second attribute with the same name makes LINQ to XML throw.
            if (keepAttachment != null && smtpAction.Attribute(keepAttachment.Name) == null)
            {
                smtpAction.Add(keepAttachment);
            }

            #endregion Keep attachment on Web Portal

            #region Require administrative approval

            // The attribute is copied whatever its value, so "false" is carried over as well.
            var adminApproval = action.Attribute("requireAdministrativeApproval");
            if (adminApproval != null)
            {
                smtpAction.Add(adminApproval);
            }

            #endregion Require administrative approval

            #region Auto approval

            var autoApprovalThreshold = action.Attribute("autoApprovalThreshold");
            if (autoApprovalThreshold != null)
            {
                smtpAction.Add(autoApprovalThreshold);
            }

            #endregion Auto approval

            #region Send message notification

            var sendAdminApproval = action.Attribute("sendAdministrativeApproval");
            if (sendAdminApproval != null)
            {
                smtpAction.Add(sendAdminApproval);
            }

            #endregion Send message notification

            // The name is generated last, because it depends on the actionType and every flag set
            // above.
            var name = CreateActionName(smtpAction);
            smtpAction.SetAttributeValue("name", name);
            return smtpAction;
        }

        /// <summary>
        /// Builds a readable name from the action's attributes. The base text comes from the action
        /// type, an upload suffix is added only when keepAttachmentOnWebPortal parses to true, and
        /// a lock suffix only when requireAdministrativeApproval also parses to true. For example,
        /// Allow with both flags true and no further attributes gives "Allow attachment, upload
        /// file to Web Portal and lock".
        /// </summary>
        private static string CreateActionName([NotNull] XElement action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            var name = new System.Text.StringBuilder();

            // Create base
            var actionTypeValue = action.Attribute("actionType")?.Value;

            // Enum.Parse throws if actionType is missing or unknown. Convert always writes a
            // parsed value before calling this.
            var actionType = (SmtpContentFilterActionType)Enum.Parse(typeof(SmtpContentFilterActionType), actionTypeValue);

            // Any type other than these three adds no base text.
            switch (actionType)
            {
                case SmtpContentFilterActionType.Allow:
                    name.Append("Allow attachment");
                    break;

                case SmtpContentFilterActionType.Remove:
                    name.Append("Remove attachment");
                    break;

                case SmtpContentFilterActionType.Reject:
                    name.Append("Reject entire mail");
                    break;
            }

            // Add attachment upload
            var keepAttachmentValue = action.Attribute("keepAttachmentOnWebPortal");
            // A value of "false" or one that is not a bool adds no upload suffix, and then no lock
            // details either.
            if ((keepAttachmentValue != null) && bool.TryParse(keepAttachmentValue.Value, out var keep) && keep)
            {
                name.Append(", upload file to Web Portal");

                // Add locking
                var adminApproval = action.Attribute("requireAdministrativeApproval");
                if (adminApproval != null && bool.TryParse(adminApproval.Value, out var approvalRequired) && approvalRequired)
                {
                    name.Append(" and lock");

                    var lockDetails = new System.Collections.Generic.List<string>();

                    // Both details depend only on whether the attribute is present, not on its
                    // value.
                    if (action.Attribute("autoApprovalThreshold") != null)
                    {
                        lockDetails.Add("auto-approval");
                    }

                    if (action.Attribute("sendAdministrativeApproval") != null)
                    {
                        lockDetails.Add("notification");
                    }

                    if (!lockDetails.IsNullOrEmpty())
                    {
                        name.Append(" with " + lockDetails.Join(" and "));
                    }
                }
            }

            return name.ToString();
        }

        /// <summary>
        /// Returns true when any smtpAction under parent, at any depth, has exactly the same name;
        /// the comparison is case-sensitive and ordinal.
        /// </summary>
        private bool ExistsAction(XElement parent, XElement action)
        {
            var name = action.Attribute("name")?.Value;

            foreach (var existingAction in parent.Descendants("smtpAction"))
            {
                if (existingAction.Attribute("name")?.Value == name)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Changes the action's name until it is either unused under parent or used by an action
        /// with the same settings. If "Allow attachment" belongs to an action with different
        /// settings, the name becomes "Allow attachment (2)", then "(3)", and so on. The loop ends
        /// because only a finite number of names exist under parent.
        /// </summary>
        private static void EnsureUniqueName(XElement parent, XElement action)
        {
            var baseName = action.Attribute("name")?.Value;
            for (var i = 2; ; i++)
            {
                var name = action.Attribute("name")?.Value;
                var existing = parent.Descendants("smtpAction").FirstOrDefault(a => a.Attribute("name")?.Value == name);
                if (existing == null || SameSettings(existing, action))
                {
                    return;
                }

                // The suffix is always added to the original base name, so the next try is "Name
                // (3)" and not "Name (2) (3)".
                action.SetAttributeValue("name", baseName + " (" + i + ")");
            }
        }

        /// <summary>
        /// Two actions have the same settings when they have the same number of attributes other
        /// than name and each attribute of the first has an equal string value on the second. The
        /// order of attributes does not matter, but "True" and "true" count as different values.
        /// </summary>
        private static bool SameSettings(XElement first, XElement second)
        {
            var firstAttributes = first.Attributes().Where(a => a.Name != "name").ToList();
            var secondCount = second.Attributes().Count(a => a.Name != "name");
            return firstAttributes.Count == secondCount
                && firstAttributes.All(a => second.Attribute(a.Name)?.Value == a.Value);
        }
    }
}
