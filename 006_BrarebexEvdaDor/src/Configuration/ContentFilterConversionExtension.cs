using System;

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
				if (entry.MediaType.IsNotNullOrEmpty())
					condition.ContentTypes.Add(new ContentTypeConfigurationElement { Value = entry.MediaType });
				element.Conditions.Add(condition);

				result.FilterEntries.Add(element);
			}

			return result;
		}

		public static SmtpContentFilterActionConfigurationElement Convert([NotNull] this SmtpContentFilterAction action)
		{
			if (action == null)
				throw new ArgumentNullException(nameof(action));

			return new SmtpContentFilterActionConfigurationElement
			       {
				       Name = action.Name,
				       ActionType = action.ActionType,
				       IsAttachmentPasswordRequired = action.IsAttachmentPasswordRequired,
				       KeepAttachmentOnWebPortal = action.KeepAttachmentOnWebPortal,
				       RequireAdministrativeApproval = action.RequireAdministrativeApproval,
				       AutoApproveThreshold = action.AutoApproveThreshold
			       };
		}

		public static WebPortalContentFilterActionConfigurationElement Convert([NotNull] this WebPortalContentFilterAction action)
		{
			if (action == null)
				throw new ArgumentNullException(nameof(action));

			return new WebPortalContentFilterActionConfigurationElement
			       {
				       Name = action.Name,
				       ActionType = action.ActionType,
				       RequireAdministrativeApproval = action.RequireAdministrativeApproval,
				       AutoApproveThreshold = action.AutoApproveThreshold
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
				       AutoApproveThreshold = element.AutoApproveThreshold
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
				       AutoApproveThreshold = element.AutoApproveThreshold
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

			var refuses = element.ActionType == SmtpContentFilterActionType.Reject || element.ActionType == SmtpContentFilterActionType.Remove;
			return new WebPortalContentFilterActionConfigurationElement
			       {
				       Name = element.Name,
				       ActionType = refuses ? WebPortalContentFilterActionType.Reject : WebPortalContentFilterActionType.NoChange,
				       RequireAdministrativeApproval = element.RequireAdministrativeApproval,
				       AutoApproveThreshold = element.AutoApproveThreshold
			       };
		}
	}
}
