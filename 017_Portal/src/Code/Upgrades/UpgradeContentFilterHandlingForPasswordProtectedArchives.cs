/*
 * For versions below 13.1.19176, turns each content filter set's passwordProtectedArchiveHandling
 * setting into an ordinary filter entry. For each set, GetOrCreateAction maps the setting to an
 * Allow, Remove or Reject smtpAction with a fixed name and adds it to the shared
 * smtpContentFilterActions list if no action has that name yet. AddFilterEntry then shifts the
 * existing entries' indexes up by one and adds a new entry with index 0. That entry matches
 * encrypted and unprocessable ZIP content types and uses the action for both trusted and untrusted
 * mail.
 */
using System;
using System.Xml.Linq;
using System.Xml.XPath;

using Brarebex.EvdaDor.Configuration.Deployment;
using Brarebex.EvdaDor.MailValidation;
using Brarebex.EvdaDor.ServiceConfiguration;

namespace Portal.Code.Upgrades
{
	internal class UpgradeContentFilterHandlingForPasswordProtectedArchives : UpgradeConfiguration
	{
		public UpgradeContentFilterHandlingForPasswordProtectedArchives(ConfigurationFileUpdateInstaller installer) : base(installer)
		{ }

		public override bool IsApplicable(Version previousVersion)
		{
			return previousVersion < new Version(13, 1, 19176);
		}

		public override string ExecuteUpgradeRaw(string content)
		{
			var configurationDocument = XDocument.Parse(content);

			if (configurationDocument.Root == null)
			{
				return content;
			}

			// The ! only silences the compiler's null warning. The code expects the actions list
			// to exist already, as the content filter action upgrades create it.
			var contentFilterActionsNode = configurationDocument.Root.XPathSelectElement("//brarebex.evdador.contentfilter/actions/smtpContentFilterActions")!;

			foreach (var contentFilterSetNode in configurationDocument.Root.XPathSelectElements("//brarebex.evdador.contentfilter/contentFilters/set"))
			{
				// A missing setting is treated as "Ignore", which falls into the Allow branch of
				// GetOrCreateAction.
				var archiveHandling = contentFilterSetNode.Attribute("passwordProtectedArchiveHandling")?.Value ?? "Ignore";
				var actionNode = GetOrCreateAction(contentFilterActionsNode, archiveHandling);

				AddFilterEntry(contentFilterSetNode, actionNode);
			}

			return configurationDocument.ToString();
		}

		private static void AddFilterEntry(XElement contentFilterSetNode, XElement actionNode)
		{
			// Element only looks at direct children of the set, unlike the Descendants searches in
			// the other upgrades.
			var filterEntriesNode = contentFilterSetNode.Element("filterEntries");
			if (filterEntriesNode == null)
			{
				filterEntriesNode = new XElement("filterEntries");
				contentFilterSetNode.Add(filterEntriesNode);
			}
			else
			{
				// Existing indexes are only shifted when entries may exist. For example, 0, 1 and
				// 2 become 1, 2 and 3, which frees index 0 for the new entry.
				IncreaseIndexOfAllFilterEntries(filterEntriesNode);
			}

			var actionName = actionNode.Attribute("name")?.Value;

			var filterEntryNode = new XElement("filter");
			filterEntryNode.SetAttributeValue("index", 0);
			filterEntryNode.SetAttributeValue("actionNameForTrustedMails", actionName);
			filterEntryNode.SetAttributeValue("actionNameForUntrustedMails", actionName);
			// The new entry is appended last in document order even though its index is 0.
			filterEntriesNode.Add(filterEntryNode);

			var conditionsNode = new XElement("conditions");
			filterEntryNode.Add(conditionsNode);

			var conditionNode = new XElement("condition");
			conditionsNode.Add(conditionNode);

			var contentTypesNode = new XElement("contentTypes");
			conditionNode.Add(contentTypesNode);

			var contentTypeNode1 = new XElement("contentType");
			contentTypeNode1.SetAttributeValue("value", "application/zip-encrypted");
			contentTypesNode.Add(contentTypeNode1);

			var contentTypeNode2 = new XElement("contentType");
			contentTypeNode2.SetAttributeValue("value", "application/unprocessable+archive");
			contentTypesNode.Add(contentTypeNode2);
		}

		private static void IncreaseIndexOfAllFilterEntries(XElement filterEntriesNode)
		{
			foreach (var filterEntryNode in filterEntriesNode.Elements("filter"))
			{
				var indexAttribute = filterEntryNode.Attribute("index");

				if (indexAttribute != null)
				{
					// Convert.ToInt32 throws a FormatException on an index that is not a number.
					// Filters without an index are left as they are.
					var index = Convert.ToInt32(indexAttribute.Value);
					filterEntryNode.SetAttributeValue("index", ++index);
				}
			}
		}

		private static XElement GetOrCreateAction(XElement contentFilterActionNode, string archiveHandling)
		{
			SmtpContentFilterActionType actionType;
			string actionName;

			// The comparison ignores case, so "RemoveFromMail" and "removefrommail" both pick
			// Remove.
			if (string.Equals(archiveHandling, "removeFromMail", StringComparison.OrdinalIgnoreCase))
			{
				actionType = SmtpContentFilterActionType.Remove;
				actionName = "Remove encrypted and unprocessable ZIP archives";
			}
			else if (string.Equals(archiveHandling, "rejectMail", StringComparison.OrdinalIgnoreCase))
			{
				actionType = SmtpContentFilterActionType.Reject;
				actionName = "Reject entire email if it contains encrypted or unprocessable ZIP archives";
			}
			else
			{
				actionType = SmtpContentFilterActionType.Allow;
				actionName = "Allow encrypted and unprocessable ZIP archives";
			}

			var actionNode = new XElement("smtpAction");
			actionNode.SetAttributeValue("actionType", actionType);
			actionNode.SetAttributeValue("name", actionName);

			if (!ActionExists(contentFilterActionNode, actionNode))
			{
				contentFilterActionNode.Add(actionNode);
			}

			// If an action with this name already exists, the returned element is a new, detached
			// one. AddFilterEntry only reads its name, so the filter still points to the existing
			// action.
			return actionNode;
		}

		/// <summary>
		/// Returns true when any smtpAction under parent, at any depth, has exactly the same name;
		/// the comparison is case-sensitive and ordinal.
		/// </summary>
		private static bool ActionExists(XElement parent, XElement action)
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
	}
}
