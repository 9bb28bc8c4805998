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
				result.FilterEntries.Add(new ContentFilterEntryConfigurationElement
				                         {
					                         Index = index,
					                         FileNamePattern = entry.FileNamePattern,
					                         MediaType = entry.MediaType,
					                         ActionOnTrustedMails = entry.ActionOnTrustedMails,
					                         ActionOnUntrustedMails = entry.ActionOnUntrustedMails,
					                         ActionOnWebPortalMails = entry.ActionOnWebPortalMails
				                         });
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
				       KeepAttachmentOnWebPortal = action.KeepAttachmentOnWebPortal
			       };
		}

		public static WebPortalContentFilterActionConfigurationElement Convert([NotNull] this WebPortalContentFilterAction action)
		{
			if (action == null)
				throw new ArgumentNullException(nameof(action));

			return new WebPortalContentFilterActionConfigurationElement
			       {
				       Name = action.Name,
				       ActionType = action.ActionType
			       };
		}
	}
}
