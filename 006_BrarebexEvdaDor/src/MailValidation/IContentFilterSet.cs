using System;
using System.Collections.Generic;
using System.Threading;

using Brarebex.EvdaDor.ServiceConfiguration;

using SharpCompress.Archives.Zip;

using GZipStream = System.IO.Compression.GZipStream;

namespace Brarebex.EvdaDor.MailValidation
{
	/// <summary>
	/// The content filter rules that apply to one mail (sender and recipient), merged from all
	/// content filter sets that apply.
	/// </summary>
	public interface IContentFilterSet
	{
		/// <summary>
		/// Gets the names of the content filter sets merged into this one.
		/// </summary>
		IEnumerable<string> ContentFilterSetNames { get; }

		/// <summary>
		/// Gets the largest mail size in bytes, or <c>null</c> for no limit.
		/// </summary>
		long? MaxMailSize { get; }

		/// <summary>
		/// Gets the attachment size in bytes above which attachments are uploaded to the Web Portal, or
		/// <c>null</c> for none.
		/// </summary>
		long? AutoUploadToWebPortalThreshold { get; }

		/// <summary>
		/// Gets which attachments above <see cref="AutoUploadToWebPortalThreshold"/> are uploaded.
		/// </summary>
		WebPortalUploadStrategy AutoUploadToWebPortalStrategy { get; }

		/// <summary>
		/// Gets the deepest archive nesting level that is still scanned; deeper archives are rejected.
		/// </summary>
		int RejectNestedArchiveThreshold { get; }

		/// <summary>
		/// Returns the action for a file, judged by name, media type and size.
		/// </summary>
		/// <param name="fileName">The file name.</param>
		/// <param name="isOfMediaType">Tells whether the file is of a media type a filter entry names.</param>
		/// <param name="mailIsTrusted">If set to <c>true</c>, the actions for trusted mails apply.</param>
		/// <param name="recipientIsLocalUser">If set to <c>true</c>, the mail is sent to a local recipient.</param>
		/// <param name="size">The size of the file, in bytes.</param>
		/// <param name="isFileInArchive">If set to <c>true</c>, the file was found inside an archive.</param>
		SmtpContentFilterAction GetSmtpContentFilterAction(string fileName, Func<string, bool> isOfMediaType, bool mailIsTrusted, bool recipientIsLocalUser, long size, bool isFileInArchive = false);

		/// <summary>
		/// Returns the action for a ZIP archive: the most severe of the action for the archive itself
		/// and the actions for the files it contains.
		/// </summary>
		SmtpContentFilterAction GetSmtpContentFilterAction(string fileName, long fileSize, ZipArchive archive, bool mailIsTrusted, bool recipientIsLocalUser, CancellationToken cancellationToken);

		/// <summary>
		/// Returns the action for a GZIP file: the most severe of the action for the file itself and
		/// the action for its decompressed content.
		/// </summary>
		SmtpContentFilterAction GetSmtpContentFilterAction(string fileName, long fileSize, GZipStream archive, bool mailIsTrusted, bool recipientIsLocalUser);

		/// <summary>
		/// Returns the action for a file uploaded to the Web Portal, judged by name, media type and size.
		/// </summary>
		WebPortalContentFilterAction GetWebPortalContentFilterAction(string fileName, Func<string, bool> isOfMediaType, long size, bool isFileInArchive = false);

		/// <summary>
		/// Returns the action for a ZIP archive uploaded to the Web Portal: the most severe of the action
		/// for the archive itself and the actions for the files it contains.
		/// </summary>
		WebPortalContentFilterAction GetWebPortalContentFilterAction(string fileName, long fileSize, ZipArchive archive, CancellationToken cancellationToken);

		/// <summary>
		/// Returns the action for a GZIP file uploaded to the Web Portal: the most severe of the action
		/// for the file itself and the action for its decompressed content.
		/// </summary>
		WebPortalContentFilterAction GetWebPortalContentFilterAction(string fileName, long fileSize, GZipStream archive);
	}
}
