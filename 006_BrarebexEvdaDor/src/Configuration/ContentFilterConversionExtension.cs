/*
 * Converts content filter sets and actions between their replicated model and their configuration
 * elements, with one Convert overload per direction and type, chosen by the static type of the
 * argument. A set becomes an element whose entries each carry a single condition. Going back,
 * every condition and media type of an element entry fans out into its own model entry, so a round
 * trip can change the number of entries. SMTP action elements can also be mapped to Web Portal
 * action elements. Every method throws ArgumentNullException on null input, except
 * ConvertToWebPortalAction, which passes null through.
 */
using System;
using System.Linq;

using JetBrains.Annotations;

using Brarebex.EvdaDor.MailValidation;

namespace Brarebex.EvdaDor.Configuration
{
	/// <summary>
	/// Turns replicated content filter sets and actions into their configuration elements.
	/// </summary>
	public static class ContentFilterConversionExtension
	{
		/// <summary>
		/// The entries keep their order: each gets its position in the set as its index.
		/// </summary>
		public static ContentFilterSetConfigurationElement Convert([NotNull] this ContentFilterSet contentFilterSet)
		{
			if (contentFilterSet == null)
				throw new ArgumentNullException(nameof(contentFilterSet));

			var result = new ContentFilterSetConfigurationElement
			             {
				             Name = contentFilterSet.Name,
				             MaxMailSize = contentFilterSet.MaxMailSize,
				             AutoUploadToWebPortalThreshold = contentFilterSet.AutoUploadToWebPortalThreshold
			             };

			// Without a value the element keeps its default nesting threshold.
			if (contentFilterSet.RejectNestedArchiveThreshold.HasValue)
				result.RejectNestedArchiveThreshold = contentFilterSet.RejectNestedArchiveThreshold.Value;

			// Example: a set of three entries yields elements with Index 0, 1 and 2, in that
			// order.
			for (var index = 0; index < contentFilterSet.FilterEntries.Count; index++)
			{
				var entry = contentFilterSet.FilterEntries[index];
				var element = new ContentFilterEntryConfigurationElement
				              {
					              Index = index,
					              Name = entry.Name,
					              ActionOnTrustedMails = entry.ActionOnTrustedMails,
					              ActionOnUntrustedMails = entry.ActionOnUntrustedMails,
					              ActionOnWebPortalMails = entry.ActionOnWebPortalMails
				              };

				// The file name pattern and the media type of the entry become its one condition.
				var condition = new ContentFilterEntryConditionConfigurationElement { Index = 0, FileName = entry.FileNamePattern };
				// A null or empty media type adds no content type, so the condition carries only
				// the file name pattern.
				if (entry.MediaType.IsNotNullOrEmpty())
					condition.ContentTypes.Add(new ContentTypeConfigurationElement { Value = entry.MediaType });
				// The condition is numbered 0, because an entry built here never holds more than
				// one condition.
				element.Conditions.Add(condition);

				result.FilterEntries.Add(element);
			}

			return result;
		}

		/// <summary>
		/// The way back: each condition of an entry, with each of its media types, becomes an entry of
		/// its own with the entry's name and actions, in the order of the entries.
		/// </summary>
		public static ContentFilterSet Convert([NotNull] this ContentFilterSetConfigurationElement element)
		{
			if (element == null)
				throw new ArgumentNullException(nameof(element));

			// RejectNestedArchiveThreshold is copied as it is here, whereas the other direction
			// writes it only when the model holds a value.
			var result = new ContentFilterSet
			             {
				             Name = element.Name,
				             MaxMailSize = element.MaxMailSize,
				             AutoUploadToWebPortalThreshold = element.AutoUploadToWebPortalThreshold,
				             RejectNestedArchiveThreshold = element.RejectNestedArchiveThreshold
			             };

			// Entries are visited in collection order, so the model list follows that order and
			// the Index values are not consulted.
			foreach (var entry in element.FilterEntries)
			{
				foreach (var condition in entry.Conditions)
				{
					// An empty file name in configuration becomes a null pattern in the model.
					var fileNamePattern = condition.FileName.IsNullOrEmpty() ? null : condition.FileName;
					// DefaultIfEmpty(null) keeps a condition without content types from vanishing,
					// because it still yields one entry with a null media type. Example: an entry
					// whose first condition has the types "application/pdf" and "image/png" and
					// whose second condition has none gives three model entries, all with the
					// entry's name and actions.
					var mediaTypes = condition.ContentTypes.Select(c => c.Value).DefaultIfEmpty(null);
					foreach (var mediaType in mediaTypes)
					{
						result.FilterEntries.Add(new ContentFilterEntry
						                         {
							                         Name = entry.Name,
							                         FileNamePattern = fileNamePattern,
							                         MediaType = mediaType,
							                         ActionOnTrustedMails = entry.ActionOnTrustedMails,
							                         ActionOnUntrustedMails = entry.ActionOnUntrustedMails,
							                         ActionOnWebPortalMails = entry.ActionOnWebPortalMails
						                         });
					}
				}
			}

			return result;
		}

		public static SmtpContentFilterActionConfigurationElement Convert([NotNull] this SmtpContentFilterAction action)
		{
			if (action == null)
				throw new ArgumentNullException(nameof(action));

			// The values are copied one to one, with no checks of ranges or names.
			return new SmtpContentFilterActionConfigurationElement
			       {
				       Name = action.Name,
				       ActionType = action.ActionType,
				       IsAttachmentPasswordRequired = action.IsAttachmentPasswordRequired,
				       KeepAttachmentOnWebPortal = action.KeepAttachmentOnWebPortal,
				       RequireAdministrativeApproval = action.RequireAdministrativeApproval,
				       AutoApproveThreshold = action.AutoApproveThreshold,
				       ConvertWordDocumentToPdf = action.ConvertWordDocumentToPdf,
				       ConvertExcelDocumentToPdf = action.ConvertExcelDocumentToPdf,
				       RemoveActiveContentFromPdf = action.RemoveActiveContentFromPdf
			       };
		}

		/// <summary>
		/// Only the fields the Web Portal element declares are copied, so the attachment password
		/// and keep-on-portal settings of the SMTP action are not carried over.
		/// </summary>
		public static WebPortalContentFilterActionConfigurationElement Convert([NotNull] this WebPortalContentFilterAction action)
		{
			if (action == null)
				throw new ArgumentNullException(nameof(action));

			return new WebPortalContentFilterActionConfigurationElement
			       {
				       Name = action.Name,
				       ActionType = action.ActionType,
				       RequireAdministrativeApproval = action.RequireAdministrativeApproval,
				       AutoApproveThreshold = action.AutoApproveThreshold,
				       ConvertWordDocumentToPdf = action.ConvertWordDocumentToPdf,
				       ConvertExcelDocumentToPdf = action.ConvertExcelDocumentToPdf,
				       RemoveActiveContentFromPdf = action.RemoveActiveContentFromPdf
			       };
		}

		public static SmtpContentFilterAction Convert([NotNull] this SmtpContentFilterActionConfigurationElement element)
		{
			if (element == null)
				throw new ArgumentNullException(nameof(element));

			return new SmtpContentFilterAction
			       {
				       Name = element.Name,
				       ActionType = element.ActionType,
				       IsAttachmentPasswordRequired = element.IsAttachmentPasswordRequired,
				       KeepAttachmentOnWebPortal = element.KeepAttachmentOnWebPortal,
				       RequireAdministrativeApproval = element.RequireAdministrativeApproval,
				       SendAdministrativeNotification = element.SendAdministrativeNotification,
				       AutoApproveThreshold = element.AutoApproveThreshold,
				       ConvertWordDocumentToPdf = element.ConvertWordDocumentToPdf,
				       ConvertExcelDocumentToPdf = element.ConvertExcelDocumentToPdf,
				       RemoveActiveContentFromPdf = element.RemoveActiveContentFromPdf
			       };
		}

		public static WebPortalContentFilterAction Convert([NotNull] this WebPortalContentFilterActionConfigurationElement element)
		{
			if (element == null)
				throw new ArgumentNullException(nameof(element));

			return new WebPortalContentFilterAction
			       {
				       Name = element.Name,
				       ActionType = element.ActionType,
				       RequireAdministrativeApproval = element.RequireAdministrativeApproval,
				       SendAdministrativeNotification = element.SendAdministrativeNotification,
				       AutoApproveThreshold = element.AutoApproveThreshold,
				       ConvertWordDocumentToPdf = element.ConvertWordDocumentToPdf,
				       ConvertExcelDocumentToPdf = element.ConvertExcelDocumentToPdf,
				       RemoveActiveContentFromPdf = element.RemoveActiveContentFromPdf
			       };
		}

		/// <summary>
		/// The Web Portal action standing in for an SMTP action: a file an SMTP action would remove or
		/// reject is refused, any other is taken. <c>null</c> stays <c>null</c>.
		/// </summary>
		[CanBeNull]
		public static WebPortalContentFilterActionConfigurationElement ConvertToWebPortalAction([CanBeNull] this SmtpContentFilterActionConfigurationElement element)
		{
			if (element == null)
				return null;

			// Only the action type is translated. IsAttachmentPasswordRequired and
			// KeepAttachmentOnWebPortal are dropped, while the approval, notification, threshold
			// and PDF settings carry over unchanged.
			var refuses = element.ActionType == SmtpContentFilterActionType.Reject || element.ActionType == SmtpContentFilterActionType.Remove;
			return new WebPortalContentFilterActionConfigurationElement
			       {
				       Name = element.Name,
				       ActionType = refuses ? WebPortalContentFilterActionType.Reject : WebPortalContentFilterActionType.NoChange,
				       RequireAdministrativeApproval = element.RequireAdministrativeApproval,
				       SendAdministrativeNotification = element.SendAdministrativeNotification,
				       AutoApproveThreshold = element.AutoApproveThreshold,
				       ConvertWordDocumentToPdf = element.ConvertWordDocumentToPdf,
				       ConvertExcelDocumentToPdf = element.ConvertExcelDocumentToPdf,
				       RemoveActiveContentFromPdf = element.RemoveActiveContentFromPdf
			       };
		}
	}
}
