using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Configuration;
using Brarebex.EvdaDor.Infrastructure.IO;
using Brarebex.EvdaDor.Mime;
using Brarebex.EvdaDor.Mime.Detection;

using ZipArchive = SharpCompress.Archives.Zip.ZipArchive;

namespace Brarebex.EvdaDor.MailValidation
{
	/// <summary>
	/// The matching of files against the entries of the merged sets, and the content of GZIP files.
	/// </summary>
	public partial class MergedContentFilterSet
	{
		/// <summary>
		/// A GZIP file holds one file. Its content is judged like a file found inside an archive, under
		/// the name of the GZIP file without its extension: "report.exe.gz" is judged as "report.exe".
		/// </summary>
		private (ContentFilterEntry, T) GetContentFilterAction<T>(GZipStream archive, string archiveFileName, bool mailIsTrusted, bool recipientIsLocalUser, Func<int, T> rejectedNestedArchiveHandler, Func<string, Func<string, bool>, bool, bool, long, bool, (ContentFilterEntry, T)> getActionForFileHandler, int level = 0) where T : ContentFilterAction
		{
			using (_Trace.StartOperation("Retrieving content filter action for GZIP archive '{0}'", archiveFileName))
			{
				// Same nesting rule as for ZIP archives: the check comes before the content is read.
				if (level > RejectNestedArchiveThreshold)
				{
					_Trace.Verbose("Level of nested archives '{0}' is higher than threshold '{1}'", level, RejectNestedArchiveThreshold);
					return (null, rejectedNestedArchiveHandler(level));
				}

				var fileName = GetNameOfCompressedFile(archiveFileName);

				using (var seekableStream = SeekableStream.Create(archive))
				{
					var size = seekableStream.Length;
					var mimeType = MimeDetection.DetectMimeType(seekableStream);
					_Trace.Verbose("Content '{0}' of GZIP archive has mime type '{1}' and {2} byte", fileName, mimeType, size);

					if (MimeTypes.IsMimeType(mimeType, "application/gzip"))
					{
						seekableStream.Seek(0, SeekOrigin.Begin);
						using (var gzip = new GZipStream(seekableStream, CompressionMode.Decompress, true))
						{
							return GetContentFilterAction(gzip, fileName, mailIsTrusted, recipientIsLocalUser, rejectedNestedArchiveHandler, getActionForFileHandler, level + 1);
						}
					}

					if (MimeTypes.IsMimeType(mimeType, "application/zip"))
					{
						seekableStream.Seek(0, SeekOrigin.Begin);
						using (var zipArchive = ZipArchive.Open(seekableStream, DefaultReaderOptionsWithEncoding))
						{
							return GetContentFilterAction(zipArchive, fileName, mailIsTrusted, recipientIsLocalUser, rejectedNestedArchiveHandler, getActionForFileHandler, CancellationToken.None, level + 1);
						}
					}

					return getActionForFileHandler(fileName, s => MimeTypes.IsMimeType(mimeType, s), mailIsTrusted, recipientIsLocalUser, size, true);
				}
			}
		}

		/// <summary>
		/// "a.gz" gives "a", "a.tgz" gives "a.tar"; any other name stays as it is.
		/// </summary>
		private static string GetNameOfCompressedFile([NotNull] string archiveFileName)
		{
			var extension = Path.GetExtension(archiveFileName);
			if (string.Equals(extension, ".gz", StringComparison.OrdinalIgnoreCase))
			{
				return Path.GetFileNameWithoutExtension(archiveFileName);
			}

			if (string.Equals(extension, ".tgz", StringComparison.OrdinalIgnoreCase))
			{
				return Path.GetFileNameWithoutExtension(archiveFileName) + ".tar";
			}

			return archiveFileName;
		}

		/// <summary>
		/// An entry matches a file when one of its conditions does; an entry without conditions matches
		/// none.
		/// </summary>
		private bool IsMatch([NotNull] ContentFilterEntryConfigurationElement entry, string fileName, long size, [NotNull] Func<string, bool> isOfMediaType, bool isFileInArchive)
		{
			var condition = entry.Conditions.OrderBy(c => c.Index).FirstOrDefault(c => IsMatch(c, fileName, size, isOfMediaType));
			if (condition != null)
			{
				_Trace.Verbose("Condition {0} of content filter entry '{1}' matches '{2}' (file is in archive: {3})", condition.Index, entry.Name, fileName, isFileInArchive);
			}

			return condition != null;
		}

		/// <summary>
		/// Every part of the condition that is set must hold: the file name matches the pattern
		/// ('*' and '?', ignoring case), the size lies within the bounds (both inclusive) and the file
		/// is of one of the media types.
		/// </summary>
		private static bool IsMatch([NotNull] ContentFilterEntryConditionConfigurationElement condition, string fileName, long size, [NotNull] Func<string, bool> isOfMediaType)
		{
			if (condition.FileName.IsNotNullOrEmpty() && !fileName.MatchesWildcardPattern(condition.FileName))
				return false;

			if (condition.MinimumSize != null && size < condition.MinimumSize)
				return false;

			if (condition.MaximumSize != null && size > condition.MaximumSize)
				return false;

			return condition.ContentTypes.Count == 0 || condition.ContentTypes.Any(c => isOfMediaType(c.Value));
		}
	}
}
