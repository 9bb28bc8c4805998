/*
 * Decides what happens to a mail attachment or web-portal upload by merging several content filter
 * set configurations into one policy. The constructor folds the sets' limits into the strictest
 * values. Each lookup asks every set for its first matching entry by index, then keeps the most
 * severe action across sets. ZIP archives are walked entry by entry, recursing into nested ZIP and
 * GZIP archives up to RejectNestedArchiveThreshold levels, skipping entries that look like
 * decompression bombs and merging entry actions by severity. An archive that throws while being
 * read is re-evaluated as the media type application/unprocessable+archive, and
 * EmptyContentFilterSet returns None for every lookup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;

using InfiniTec.Collection.Generic;
using InfiniTec.Diagnostics;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Configuration;
using Brarebex.EvdaDor.Infrastructure.IO;
using Brarebex.EvdaDor.Mime;
using Brarebex.EvdaDor.Mime.Detection;
using Brarebex.EvdaDor.ServiceConfiguration;
using Brarebex.EvdaDor.UI;

using SharpCompress.Archives;
using SharpCompress.Archives.Zip;
using SharpCompress.Common;
using SharpCompress.Readers;

using ContentFilterActionConfigurationElement = Brarebex.EvdaDor.Configuration.ContentFilterActionConfigurationElement;
using ZipArchive = SharpCompress.Archives.Zip.ZipArchive;
using ContentFilterEntryConditionConfigurationElement = Brarebex.EvdaDor.Configuration.ContentFilterEntryConditionConfigurationElement;

// ReSharper disable ArrangeRedundantParentheses
// ReSharper disable CognitiveComplexity
namespace Brarebex.EvdaDor.MailValidation
{
	public partial class MergedContentFilterSet : IContentFilterSet, IEquatable<IContentFilterSet>
	{
		/// <summary>
		/// Reader options for every nested ZipArchive.Open in the archive walk; built once in the
		/// static constructor and shared by all instances.
		/// </summary>
		private static readonly ReaderOptions DefaultReaderOptionsWithEncoding;

		/// <summary>
		/// 100 MiB, i.e. 104,857,600 bytes of uncompressed size; an entry counts as a possible bomb
		/// only when it exceeds this and ArchiveMaxCompressionFactor together.
		/// </summary>
		private const long ArchiveMaxUncompressedSize = 100 * 1024 * 1024;

		/// <summary>
		/// Ratio of uncompressed to compressed size; e.g. 150 MB stored as 1 MB gives 150, above
		/// this limit.
		/// </summary>
		private const int ArchiveMaxCompressionFactor = 100;

		private readonly Trace               _Trace;
		private readonly ContentFilterActionsConfigurationElement _Actions;
		/// <summary>
		/// Enumerated in the constructor, by ContentFilterSetNames and again on every lookup.
		/// </summary>
		private readonly IEnumerable<ContentFilterSetConfigurationElement> _FilterSets;

		/// <summary>
		/// Throws ArgumentNullException for a null filterSets or trace; a null actions argument is
		/// replaced by a new ContentFilterActionsConfigurationElement, so _Actions itself is never
		/// null.
		/// </summary>
		public MergedContentFilterSet([NotNull] IEnumerable<ContentFilterSetConfigurationElement> filterSets, [CanBeNull] ContentFilterActionsConfigurationElement actions, [NotNull] Trace trace)
		{
			if (filterSets == null)
				throw new ArgumentNullException(nameof(filterSets));

			_Trace     = trace ?? throw new ArgumentNullException(nameof(trace));
			_FilterSets = filterSets.MaterializeIfRequired();
			_Actions   = actions ?? new ContentFilterActionsConfigurationElement();

			using (_Trace.StartOperation("Merging content filter set properties of {0}", _FilterSets.Select(x => x.Name).Join(", ", " and ")))
			{
				// Starts at DoNotUpload and can only switch to UploadIfFiltered, so a single set
				// asking for uploads is enough to enable them.
				AutoUploadToWebPortalStrategy = WebPortalUploadStrategy.DoNotUpload;
				foreach (var filterSet in _FilterSets)
				{
					// Keeps the smallest non-null limit, and a null limit in a set never loosens
					// it. E.g. sets with 10 MB, null and 5 MB end at 5 MB; if all are null,
					// MaxMailSize stays null.
					if (filterSet.MaxMailSize != null && filterSet.MaxMailSize < (MaxMailSize ?? long.MaxValue))
					{
						MaxMailSize = filterSet.MaxMailSize;
					}

					// Same smallest-non-null rule as the mail size limit above.
					if (filterSet.AutoUploadToWebPortalThreshold != null && filterSet.AutoUploadToWebPortalThreshold < (AutoUploadToWebPortalThreshold ?? long.MaxValue))
					{
						AutoUploadToWebPortalThreshold = filterSet.AutoUploadToWebPortalThreshold;
					}

					if (filterSet.AutoUploadToWebPortalStrategy == WebPortalUploadStrategy.UploadIfFiltered)
					{
						AutoUploadToWebPortalStrategy = WebPortalUploadStrategy.UploadIfFiltered;
					}

					// A current value of 0 counts as not yet set, so the next set's value replaces
					// it; otherwise the smaller value wins. E.g. sets with 3 then 2 give 2, while
					// sets with 3, 0, 2 go 3, then 0, then 2, because the 0 is overwritten.
					if (RejectNestedArchiveThreshold == 0 || filterSet.RejectNestedArchiveThreshold < RejectNestedArchiveThreshold)
					{
						RejectNestedArchiveThreshold = filterSet.RejectNestedArchiveThreshold;
					}
				}

				_Trace.Verbose("Message size limit is '{0}'",                MaxMailSize);
				_Trace.Verbose("Upload to Web Portal threshold is '{0}'",    AutoUploadToWebPortalThreshold);
				_Trace.Verbose("Upload to Web Portal strategy is '{0}'",     AutoUploadToWebPortalStrategy);
				_Trace.Verbose("Reject nested archives threshold is '{0}'",  RejectNestedArchiveThreshold);
			}
		}

		/// <summary>
		/// Shared instance for when no filter sets apply.
		/// </summary>
		public static IContentFilterSet Empty { get; } = new EmptyContentFilterSet();

		public IEnumerable<string> ContentFilterSetNames
		{
			get { return _FilterSets.Select(x => x.Name); }
		}

		public long? MaxMailSize { get; }

		public long? AutoUploadToWebPortalThreshold { get; }

		public WebPortalUploadStrategy AutoUploadToWebPortalStrategy { get; }

		public int RejectNestedArchiveThreshold { get; }

		/// <summary>
		/// Returns SmtpContentFilterAction.None instead of null when no entry matches or the
		/// matched action is null.
		/// </summary>
		public SmtpContentFilterAction GetSmtpContentFilterAction(string fileName, Func<string, bool> isOfMediaType, bool mailIsTrusted, bool recipientIsLocalUser, long size, bool isFileInArchive = false)
		{
			var mergedAction = GetSmtpContentFilterActionInternal(fileName, isOfMediaType, mailIsTrusted, recipientIsLocalUser, size, isFileInArchive);
			return mergedAction.Item1 == null && mergedAction.Item2 == null ? SmtpContentFilterAction.None : mergedAction.Item2 ?? SmtpContentFilterAction.None;
		}

		/// <summary>
		/// The archive file is judged twice, once as a file of type application/zip in its own
		/// right and once by the actions of the entries inside it; the more severe of the two is
		/// returned.
		/// </summary>
		public SmtpContentFilterAction GetSmtpContentFilterAction(string fileName, long fileSize, ZipArchive archive, bool mailIsTrusted, bool recipientIsLocalUser, CancellationToken cancellationToken)
		{
			// Every archive nested deeper than RejectNestedArchiveThreshold gets a plain Reject;
			// the level argument is not used.
			Func<int, SmtpContentFilterAction> rejectedNestedArchiveHandler = l => new SmtpContentFilterAction { ActionType = SmtpContentFilterActionType.Reject };
			Func<string, Func<string, bool>, bool, bool, long, bool, (ContentFilterEntry, SmtpContentFilterAction)> getActionForFileHandler = GetSmtpContentFilterActionInternal;
			// Evaluated before the try block, so an exception from this call is not turned into
			// the unprocessable-archive result.
			var actionForSelf = GetSmtpContentFilterActionInternal(fileName, s => MimeTypes.IsMimeType("application/zip", s), mailIsTrusted, recipientIsLocalUser, fileSize);
			
			try
			{
				var actionForZip = GetContentFilterAction(archive, fileName, mailIsTrusted, recipientIsLocalUser, rejectedNestedArchiveHandler, getActionForFileHandler, cancellationToken);

				// Falls back to None when neither the archive itself nor any entry produced an
				// action.
				return GetHighestSeverityActionOrDefault(actionForSelf, actionForZip, SmtpContentFilterAction.None);
			}
			catch (Exception e)
			{
				// Any exception from walking the archive, including from nested archives, is
				// treated as a corrupted archive.
				_Trace.ExceptionAsVerbose(e, "ZIP archive '{0}' is corrupted: {1}", fileName, e.Message);

				// Re-evaluates the file under the media type application/unprocessable+archive so
				// that filter entries for that type decide; this result replaces actionForSelf
				// rather than being merged with it.
				var (_, unprocessableArchiveFilterAction) = GetSmtpContentFilterActionInternal(fileName, s => MimeTypes.IsMimeType("application/unprocessable+archive", s), mailIsTrusted, recipientIsLocalUser, fileSize);

				return unprocessableArchiveFilterAction ?? SmtpContentFilterAction.None;
			}
		}

		/// <summary>
		/// GZIP counterpart of the ZIP overload; the walk receives no cancellation token.
		/// </summary>
		public SmtpContentFilterAction GetSmtpContentFilterAction(string fileName, long fileSize, GZipStream archive, bool mailIsTrusted, bool recipientIsLocalUser)
		{
			Func<int, SmtpContentFilterAction> rejectedNestedArchiveHandler = l => new SmtpContentFilterAction { ActionType = SmtpContentFilterActionType.Reject };
			Func<string, Func<string, bool>, bool, bool, long, bool, (ContentFilterEntry, SmtpContentFilterAction)> getActionForFileHandler = GetSmtpContentFilterActionInternal;
			var actionForSelf = GetSmtpContentFilterActionInternal(fileName, s => MimeTypes.IsMimeType("application/gzip", s), mailIsTrusted, recipientIsLocalUser, fileSize);

			try
			{
				var actionForZip = GetContentFilterAction(archive, fileName, mailIsTrusted, recipientIsLocalUser, rejectedNestedArchiveHandler, getActionForFileHandler);
				return GetHighestSeverityActionOrDefault(actionForSelf, actionForZip, SmtpContentFilterAction.None);
			}
			catch (Exception e)
			{
				// Same corrupted-archive handling as the ZIP overload.
				_Trace.ExceptionAsVerbose(e, "GZIP archive '{0}' is corrupted: {1}", fileName, e.Message);

				var (_, unprocessableArchiveFilterAction) = GetSmtpContentFilterActionInternal(fileName, s => MimeTypes.IsMimeType("application/unprocessable+archive", s), mailIsTrusted, recipientIsLocalUser, fileSize);

				return unprocessableArchiveFilterAction ?? SmtpContentFilterAction.None;
			}
		}

		/// <summary>
		/// Returns WebPortalContentFilterAction.None instead of null when nothing matched.
		/// </summary>
		public WebPortalContentFilterAction GetWebPortalContentFilterAction(string fileName, Func<string, bool> isOfMediaType, long size, bool isFileInArchive = false)
		{
			var mergedAction = GetWebPortalContentFilterActionInternal(fileName, isOfMediaType, size, isFileInArchive);
			return mergedAction.Item1 == null && mergedAction.Item2 == null ? WebPortalContentFilterAction.None : mergedAction.Item2 ?? WebPortalContentFilterAction.None;
		}

		public WebPortalContentFilterAction GetWebPortalContentFilterAction(string name, long size, ZipArchive archive, CancellationToken cancellationToken)
		{
			// Adapts the web-portal lookup to the walker's handler signature by dropping the trust
			// and local-recipient flags.
			Func<string, Func<string, bool>, bool, bool, long, bool, (ContentFilterEntry, WebPortalContentFilterAction)> getActionForFileHandler =
				(fileName, mediaTypeHandler, isMailTrusted, isRecipientLocal, fileSize, isFileInArchive) => GetWebPortalContentFilterActionInternal(fileName, mediaTypeHandler, fileSize, isFileInArchive);
			var actionForSelf = GetWebPortalContentFilterActionInternal(name, s => MimeTypes.IsMimeType("application/zip", s), size);
			
			try
			{
				// The walker gets true for both flags; they only reach the handler, which ignores
				// them.
				var actionForZip = GetContentFilterAction(archive, name, true, true, l => new WebPortalContentFilterAction { ActionType = WebPortalContentFilterActionType.Reject }, getActionForFileHandler, cancellationToken);
				return GetHighestSeverityActionOrDefault(actionForSelf, actionForZip, WebPortalContentFilterAction.None);
			}
			catch (Exception e)
			{
				_Trace.ExceptionAsVerbose(e, "ZIP archive '{0}' is corrupted: {1}", name, e.Message);

				var (_, unprocessableArchiveFilterAction) = GetWebPortalContentFilterActionInternal(name, s => MimeTypes.IsMimeType("application/unprocessable+archive", s), size);

				return unprocessableArchiveFilterAction ?? WebPortalContentFilterAction.None;
			}
		}

		/// <summary>
		/// GZIP counterpart of the web-portal ZIP overload, without a cancellation token.
		/// </summary>
		public WebPortalContentFilterAction GetWebPortalContentFilterAction(string name, long size, GZipStream archive)
		{
			Func<string, Func<string, bool>, bool, bool, long, bool, (ContentFilterEntry, WebPortalContentFilterAction)> getActionForFileHandler =
				(fileName, mediaTypeHandler, isMailTrusted, isRecipientLocal, fileSize, isFileInArchive) => GetWebPortalContentFilterActionInternal(fileName, mediaTypeHandler, fileSize, isFileInArchive);
			var actionForSelf = GetWebPortalContentFilterActionInternal(name, s => MimeTypes.IsMimeType("application/gzip", s), size);
			
			try
			{
				var actionForZip = GetContentFilterAction(archive, name, true, true, l => new WebPortalContentFilterAction { ActionType = WebPortalContentFilterActionType.Reject }, getActionForFileHandler);
				return GetHighestSeverityActionOrDefault(actionForSelf, actionForZip, WebPortalContentFilterAction.None);
			}
			catch (Exception e)
			{
				_Trace.ExceptionAsVerbose(e, "GZIP archive '{0}' is corrupted: {1}", name, e.Message);

				var (_, unprocessableArchiveFilterAction) = GetWebPortalContentFilterActionInternal(name, s => MimeTypes.IsMimeType("application/unprocessable+archive", s), size);

				return unprocessableArchiveFilterAction ?? WebPortalContentFilterAction.None;
			}
		}

		/// <summary>
		/// Returns defaultAction when the winning tuple carries no action, which also covers both
		/// inputs being (null, null).
		/// </summary>
		private static T GetHighestSeverityActionOrDefault<T>((ContentFilterEntry, T) left, (ContentFilterEntry, T) right, T defaultAction) where T : ContentFilterAction
		{
			var actionForZip = GetHighestSeverityAction(left, right);

			return actionForZip.Item1 == null && actionForZip.Item2 == null || actionForZip.Item2 == null ? defaultAction : actionForZip.Item2;
		}

		private (ContentFilterEntry, SmtpContentFilterAction) GetSmtpContentFilterActionInternal(string fileName, Func<string, bool> isOfMediaType, bool mailIsTrusted, bool recipientIsLocalUser, long size, bool isFileInArchive = false)
		{
			// The selector maps an entry to its action name for trusted or untrusted mail and
			// looks that name up in _Actions; an unknown name yields null, and the entry is then
			// skipped during selection.
			return GetContentFilterAction<SmtpContentFilterAction, SmtpContentFilterActionConfigurationElement>(
				fileName,
				isOfMediaType,
				mailIsTrusted,
				recipientIsLocalUser,
				size,
				(element, isTrusted) => GetSmtpActionConfiguration(isTrusted ? element.ActionOnTrustedMails : element.ActionOnUntrustedMails),
				isFileInArchive);
		}

		/// <summary>
		/// Tuples with a null action are dropped and the rest ordered by severity, highest first.
		/// OrderByDescending is stable, so on equal severity the earlier argument wins. With no
		/// action at all the result is the default tuple (null, null).
		/// </summary>
		private static (ContentFilterEntry, T) GetHighestSeverityAction<T>(params (ContentFilterEntry, T)[] actions) where T : ContentFilterAction
		{
			return actions.NotNull(x => x.Item2)
			              .OrderByDescending(x => x.Item2.GetSeverity())
			              .FirstOrDefault();
		}

		/// <summary>
		/// Both flags are fixed to true: the trust flag is ignored by the selector, and
		/// recipientIsLocalUser as true keeps RequireAdministrativeApproval as configured in
		/// DeactivateOptionsIfRequired.
		/// </summary>
		private (ContentFilterEntry, WebPortalContentFilterAction) GetWebPortalContentFilterActionInternal(string fileName, Func<string, bool> isOfMediaType, long size, bool isFileInArchive = false)
		{
			return GetContentFilterAction<WebPortalContentFilterAction, WebPortalContentFilterActionConfigurationElement>(
				fileName,
				isOfMediaType,
				true,
				true,
				size,
				(element, isTrusted) => GetWebPortalActionConfiguration(element),
				isFileInArchive);
		}

		/// <summary>
		/// Recursive walk over a ZIP archive; level counts nesting depth and is 0 for the archive
		/// handed to the public overloads.
		/// </summary>
		private (ContentFilterEntry, T) GetContentFilterAction<T>(ZipArchive archive, string archiveFileName, bool mailIsTrusted, bool recipientIsLocalUser, Func<int, T> rejectedNestedArchiveHandler, Func<string, Func<string, bool>, bool, bool, long, bool, (ContentFilterEntry, T)> getActionForFileHandler, CancellationToken cancellationToken, int level = 0) where T : ContentFilterAction
		{
			using (_Trace.StartOperation("Retrieving content filter action for ZIP archive '{0}'", archiveFileName))
			{
				// E.g. with threshold 1 the outer archive (level 0) and an archive inside it
				// (level 1) are walked, while an archive at level 2 is not opened and gets the
				// rejection action; with threshold 0 every nested archive is rejected.
				if (level > RejectNestedArchiveThreshold)
				{
					_Trace.Verbose("Level of nested ZIP archives '{0}' is higher than threshold '{1}'", level, RejectNestedArchiveThreshold);
					return (null, rejectedNestedArchiveHandler(level));
				}

				// Starts as (null, null); the first entry's result is taken as is, and later ones
				// are merged by severity.
				var mergedAction = default((ContentFilterEntry, T));
				// Directory entries carry no content and are skipped.
				foreach (var entry in archive.Entries.Where(x => x.IsDirectory == false))
				{
					// Cancellation stops the walk without throwing and returns what was merged
					// from the entries seen so far.
					if (cancellationToken.IsCancellationRequested)
					{
						_Trace.Verbose("Execution has been cancelled.");
						break;
					}

					var path = entry.Key;
					// Filter entries are matched against the bare file name, not the path inside
					// the archive.
					var filename = Path.GetFileName(path);
					using (_Trace.StartOperation("Retrieving content filter action for file '{0}' ('{1}') inside of ZIP archive", path, filename))
					{
						var mimeType = string.Empty;
						(ContentFilterEntry, T) action;

						// Suspected bombs are never opened; they are judged as
						// application/unprocessable+archive with the entry's declared uncompressed
						// size.
						if (IsZipBombFile(entry))
						{
							action = getActionForFileHandler(filename, s => MimeTypes.IsMimeType("application/unprocessable+archive", s), mailIsTrusted, recipientIsLocalUser, entry.Size, true);
							mergedAction = mergedAction.Item1 == null && mergedAction.Item2 == null ? action : GetHighestSeverityAction(mergedAction, action);
							_Trace.Verbose("Content filter action after this file is '{0}'", mergedAction);
							continue;
						}

						using (var stream = entry.OpenEntryStream())
						using (var seekableStream = SeekableStream.Create(stream))
						{
							mimeType = MimeDetection.DetectMimeType(seekableStream);
							_Trace.Verbose("Mime type is '{0}'", mimeType);

							if (MimeTypes.IsMimeType(mimeType, "application/gzip")) // check gzip archive before zip archive
							{
								_Trace.Verbose("File is GZIP archive");
								// Detection has already read from the stream, so it is rewound
								// before the nested archive reader starts at the first byte.
								seekableStream.Seek(0, SeekOrigin.Begin);
								// leaveOpen is true, so seekableStream is closed by its own using
								// block rather than by the GZipStream.
								using (var gzip = new GZipStream(seekableStream, CompressionMode.Decompress, true))
								{
									// Recurses one level deeper; the GZIP walk is called without
									// the cancellation token.
									action = GetContentFilterAction(gzip, filename, mailIsTrusted, recipientIsLocalUser, rejectedNestedArchiveHandler, getActionForFileHandler, level + 1);
								}
							}
							else if (MimeTypes.IsMimeType(mimeType, "application/zip"))
							{
								_Trace.Verbose("File is ZIP archive");
								seekableStream.Seek(0, SeekOrigin.Begin);
								// Nested ZIP archives are opened with the shared code page 858
								// reader options.
								using (var nestedZipArchive = ZipArchive.Open(seekableStream, DefaultReaderOptionsWithEncoding))
								{
									action = GetContentFilterAction(nestedZipArchive, filename, mailIsTrusted, recipientIsLocalUser, rejectedNestedArchiveHandler, getActionForFileHandler, cancellationToken, level + 1);
								}
							}
							else
							{
								// mimeType is captured so the entry's detected type is compared
								// with each filter entry's type; entry.Size is the declared
								// uncompressed size.
								action = getActionForFileHandler(filename, s => MimeTypes.IsMimeType(mimeType, s), mailIsTrusted, recipientIsLocalUser, entry.Size, true);
							}
						}

						// Same merge as for bomb entries: take the first result as is, then keep
						// the more severe one.
						mergedAction = mergedAction.Item1 == null && mergedAction.Item2 == null ? action : GetHighestSeverityAction(mergedAction, action);
						_Trace.Verbose("Content filter action after this file is '{0}'", mergedAction);
					}
				}
				
				_Trace.Verbose("Content filter action for ZIP archive is '{0}'", mergedAction);
				return mergedAction;
			}
		}

		/// <summary>
		/// Within each filter set, entries are tried in Index order and the first that matches and
		/// has a non-null action wins; across sets, the most severe winner is returned. E.g. set A
		/// matching at index 1 with a mild action and set B matching at index 5 with a harsher one
		/// gives set B's action; nothing matching gives (null, null).
		/// </summary>
		private (ContentFilterEntry, T) GetContentFilterAction<T, TConfig>(string fileName, Func<string, bool> isOfMediaType, bool mailIsTrusted, bool recipientIsLocalUser, long size, Func<ContentFilterEntryConfigurationElement, bool, TConfig> contentFilterSelector, bool isFileInArchive)
			where T : ContentFilterAction
			where TConfig : ContentFilterActionConfigurationElement
		{
			using (_Trace.StartOperation("Retrieving content filter action for '{0}'", fileName))
			{
				_Trace.Verbose("File size: {0} byte, file is in archive: {1}", size, isFileInArchive);
				_Trace.Verbose("Email is trusted: {0}, recipient is local user: {1}", mailIsTrusted, recipientIsLocalUser);

				var firstMatch = _FilterSets.Select(f =>
				                            {
					                            // The cast turns the ContentFilterAction from
					                            // DeactivateOptionsIfRequired into T; the selector's
					                            // configuration type decides which concrete action
					                            // comes back.
					                            var filter = f.FilterEntries
					                                          .OrderBy(e => e.Index)
					                                          .Where(x => IsMatch(x, fileName, size, isOfMediaType, isFileInArchive))
					                                          .Select(e => (e, contentFilterSelector(e, mailIsTrusted)))
					                                          .NotNull(e => e.Item2)
					                                          .Select(e => ((ContentFilterEntry, T))(e.e, DeactivateOptionsIfRequired(e.Item2, recipientIsLocalUser)))
					                                          .FirstOrDefault();
					                            return filter;
				                            })
				                            .Where(x => x.Item1 != null || x.Item2 != null)
				                            .NotNull(x => x.Item2)
				                            .OrderByDescending(x => x.Item2.GetSeverity())
				                            .FirstOrDefault();

				if (firstMatch.Item1 == null && firstMatch.Item2 == null)
				{
					_Trace.Verbose("No content filter entry matched");
				}
				else
				{
					_Trace.Verbose("Content filter entry is '{0}' and content filter action is '{1}'", firstMatch.Item1?.Name, firstMatch.Item2);
				}

				return firstMatch;
			}
		}

		private bool IsZipBombFile(IEntry entry)
		{
			// A ZIP bomb is a piece of malicious data that expands to a huge size. It is also called a decompression bomb or a compression bomb. 
			// The result would be that the server would consume compute power and disk space trying to expand the file.
			// https://www.wired.com/2016/06/42-zip-file-can-crash-window-pc/
			// With this mitigation, if we have a file with a size of 0 or a compression ratio that is so high, that the plain size is over 100 MB, we consider it a zip bomb and won't expand it further.

			if (entry.Size == 0 || entry.CompressedSize == 0)
			{
				_Trace.Verbose("ZIP file entry '{0}' will not be expanded for content filtering because it is a possible ZIP bomb file (compressed size '{1}' or uncompressed size '{2}' is zero)", 
				               entry.Key,
				               entry.CompressedSize,
				               entry.Size);
				return true;
			}

			// CompressedSize is nonzero here, so the division is defined. E.g. 200 MB stored as 1
			// MB gives 200 and exceeds both limits; 50 MB stored as 100 KB gives 512 but stays
			// under 100 MB, so it is expanded.
			var compressionFactor = (double)entry.Size / entry.CompressedSize;

			if (compressionFactor > ArchiveMaxCompressionFactor &&
			    entry.Size > ArchiveMaxUncompressedSize)
			{
				_Trace.Verbose("ZIP file entry '{0}' will not be expanded for content filtering because it is a possible ZIP bomb file (compression factor is '{1:F2}' which is larger than the limit of '{2}', uncompressed size is '{3}' which is larger than the limit of '{4}')",
				               entry.Key,
				               compressionFactor,
				               ArchiveMaxCompressionFactor,
				               entry.Size.Format(),
				               ArchiveMaxUncompressedSize.Format());
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// Converts a configured SMTP or web-portal action into an action object adjusted for the
		/// recipient; any other configuration type throws ArgumentException.
		/// </summary>
		private static ContentFilterAction DeactivateOptionsIfRequired([NotNull] ContentFilterActionConfigurationElement instance, bool recipientIsLocalUser)
		{
			ContentFilterAction contentFilterAction;

			if (instance is SmtpContentFilterActionConfigurationElement smtpContentFilterActionConfiguration)
			{
				contentFilterAction = smtpContentFilterActionConfiguration.Convert();
			}
			else if (instance is WebPortalContentFilterActionConfigurationElement webPortalContentFilterActionConfiguration)
			{
				contentFilterAction = webPortalContentFilterActionConfiguration.Convert();
			}
			else
			{
				throw new ArgumentException($"The type {instance?.GetType()} of the parameter is not supported. " +
				                            $"Expected parameter types: {typeof(SmtpContentFilterActionConfigurationElement)}, {typeof(WebPortalContentFilterActionConfigurationElement)}.");
			}

			// Administrative approval survives only for local recipients, and when approval is
			// dropped the auto-approve threshold is cleared too, so no threshold remains without
			// approval.
			var requireAdministrativeApproval = recipientIsLocalUser && contentFilterAction.RequireAdministrativeApproval;
			var autoApproveThreshold = requireAdministrativeApproval ? contentFilterAction.AutoApproveThreshold : default(TimeSpan?);
			
			contentFilterAction.RequireAdministrativeApproval = requireAdministrativeApproval;
			contentFilterAction.AutoApproveThreshold          = autoApproveThreshold;

			// Local recipients are never asked for an attachment password.
			if (contentFilterAction is SmtpContentFilterAction smtpContentFilterAction && recipientIsLocalUser)
			{
				smtpContentFilterAction.IsAttachmentPasswordRequired = false;
			}

			return contentFilterAction;
		}

		/// <summary>
		/// Case-sensitive ordinal name match; returns null when no configured SMTP action has that
		/// name.
		/// </summary>
		private SmtpContentFilterActionConfigurationElement GetSmtpActionConfiguration(string actionName)
		{
			return _Actions.SmtpContentFilterActions.FirstOrDefault(x => string.Equals(x.Name, actionName));
		}

		private WebPortalContentFilterActionConfigurationElement GetWebPortalActionConfiguration([NotNull] ContentFilterEntryConfigurationElement contentFilterEntry)
		{
			// An explicitly named web-portal action takes precedence over the fallback setting.
			if (contentFilterEntry.ActionOnWebPortalMails.IsNotNullOrEmpty())
			{
				return _Actions.WebPortalContentFilterActions.FirstOrDefault(x => string.Equals(x.Name, contentFilterEntry.ActionOnWebPortalMails));
			}

			string actionName;
			switch (contentFilterEntry.ActionOnWebPortalMailsFallback)
			{
				case WebPortalContentFilterActionFallback.Block:
					// Null means this entry yields no action, so the next matching entry of its
					// set is tried instead.
					return null;
				case WebPortalContentFilterActionFallback.DecideByActionForUntrustedMails:
					actionName = contentFilterEntry.ActionOnUntrustedMails;
					break;
				case WebPortalContentFilterActionFallback.DecideByActionForTrustedMails:
					actionName = contentFilterEntry.ActionOnTrustedMails;
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(contentFilterEntry.ActionOnWebPortalMailsFallback), contentFilterEntry.ActionOnWebPortalMailsFallback, "Invalid web portal action fallback value.");
			}

			// Reuses the named SMTP action's configuration, converted with
			// ConvertToWebPortalAction.
			return _Actions.SmtpContentFilterActions.FirstOrDefault(x => string.Equals(x.Name, actionName)).ConvertToWebPortalAction();
		}

		#region IEquatable
		/// <summary>
		/// Compares the set names with IsEquivalant when both are non-null, plus the four merged
		/// limits; any IContentFilterSet implementation with the same values counts as equal.
		/// </summary>
		public bool Equals(IContentFilterSet other)
		{
			if (other == null)
				return false;
			if (ReferenceEquals(this, other))
				return true;
			var namesAreEqual = ContentFilterSetNames != null && other.ContentFilterSetNames != null
				                    ? ContentFilterSetNames.IsEquivalant(other.ContentFilterSetNames)
				                    : Equals(ContentFilterSetNames, other.ContentFilterSetNames);
			return namesAreEqual && MaxMailSize == other.MaxMailSize && AutoUploadToWebPortalThreshold == other.AutoUploadToWebPortalThreshold && AutoUploadToWebPortalStrategy == other.AutoUploadToWebPortalStrategy && RejectNestedArchiveThreshold == other.RejectNestedArchiveThreshold;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			if (ReferenceEquals(this, obj))
				return true;
			// Only objects of the exact same runtime type are compared further.
			if (obj.GetType() != GetType())
				return false;
			return Equals((IContentFilterSet)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Names are folded in sequence order by multiplying by 397 and XOR-ing; unchecked
				// lets the products wrap instead of throwing.
				var hashCode = ContentFilterSetNames.Aggregate(0, (current, name) => (current * 397) ^ name.GetHashCode());
				hashCode = (hashCode * 397) ^ MaxMailSize.GetHashCode();
				hashCode = (hashCode * 397) ^ AutoUploadToWebPortalThreshold.GetHashCode();
				hashCode = (hashCode * 397) ^ (int)AutoUploadToWebPortalStrategy;
				hashCode = (hashCode * 397) ^ RejectNestedArchiveThreshold;
				return hashCode;
			}
		}
		#endregion

		static MergedContentFilterSet()
		{
			// Sets code page 858 as the default encoding for entry names in nested ZIP archives.
			DefaultReaderOptionsWithEncoding = new ReaderOptions
			                                   {
				                                   ArchiveEncoding = new ArchiveEncoding
				                                                     {
					                                                     // Encoding code page 858 is a variant of CP850 with the addition of 'Euro Sign'.
					                                                     Default = System.Text.Encoding.GetEncoding(858)
				                                                     }
			                                   };
		}
		
		/// <summary>
		/// Null-object implementation: no names, no limits, and None for every lookup, archives
		/// included.
		/// </summary>
		private class EmptyContentFilterSet : IContentFilterSet, IEquatable<IContentFilterSet>
		{
			public IEnumerable<string> ContentFilterSetNames => Enumerable.Empty<string>();

			public long? MaxMailSize => null;

			public long? AutoUploadToWebPortalThreshold => null;

			public WebPortalUploadStrategy AutoUploadToWebPortalStrategy => default(WebPortalUploadStrategy);

			/// <summary>
			/// No nesting limit applies, and its archive lookups never walk entries anyway.
			/// </summary>
			public int RejectNestedArchiveThreshold => int.MaxValue;

			public SmtpContentFilterAction GetSmtpContentFilterAction(string fileName, Func<string, bool> isOfMediaType, bool mailIsTrusted, bool recipientIsLocalUser, long size, bool isFileInArchive = false)
			{
				return SmtpContentFilterAction.None;
			}

			public SmtpContentFilterAction GetSmtpContentFilterAction(string fileName, long fileSize, ZipArchive archive, bool mailIsTrusted, bool recipientIsLocalUser, CancellationToken cancellationToken)
			{
				return SmtpContentFilterAction.None;
			}

			public SmtpContentFilterAction GetSmtpContentFilterAction(string fileName, long fileSize, GZipStream archive, bool mailIsTrusted, bool recipientIsLocalUser)
			{
				return SmtpContentFilterAction.None;
			}

			public WebPortalContentFilterAction GetWebPortalContentFilterAction(string fileName, Func<string, bool> isOfMediaType, long size, bool isFileInArchive = false)
			{
				return WebPortalContentFilterAction.None;
			}

			public WebPortalContentFilterAction GetWebPortalContentFilterAction(string fileName, long fileSize, ZipArchive archive, CancellationToken cancellationToken)
			{
				return WebPortalContentFilterAction.None;
			}

			public WebPortalContentFilterAction GetWebPortalContentFilterAction(string fileName, long fileSize, GZipStream archive)
			{
				return WebPortalContentFilterAction.None;
			}

			#region IEquatable
			/// <summary>
			/// Compares the same five values as MergedContentFilterSet.Equals.
			/// </summary>
			public bool Equals(IContentFilterSet other)
			{
				if (other == null)
					return false;
				if (ReferenceEquals(this, other))
					return true;
				var namesAreEqual = ContentFilterSetNames != null && other.ContentFilterSetNames != null
					                    ? ContentFilterSetNames.IsEquivalant(other.ContentFilterSetNames)
					                    : Equals(ContentFilterSetNames, other.ContentFilterSetNames);
				return namesAreEqual && MaxMailSize == other.MaxMailSize && AutoUploadToWebPortalThreshold == other.AutoUploadToWebPortalThreshold && AutoUploadToWebPortalStrategy == other.AutoUploadToWebPortalStrategy && RejectNestedArchiveThreshold == other.RejectNestedArchiveThreshold;
			}

			public override bool Equals(object obj)
			{
				if (obj == null)
					return false;
				if (ReferenceEquals(this, obj))
					return true;
				if (obj.GetType() != GetType())
					return false;
				return Equals((IContentFilterSet)obj);
			}

			public override int GetHashCode()
			{
				unchecked
				{
					// Built with the same formula as the merged set's hash code, so equal values
					// give equal hashes across both types.
					var hashCode = ContentFilterSetNames.Aggregate(0, (current, name) => (current * 397) ^ name.GetHashCode());
					hashCode = (hashCode * 397) ^ MaxMailSize.GetHashCode();
					hashCode = (hashCode * 397) ^ AutoUploadToWebPortalThreshold.GetHashCode();
					hashCode = (hashCode * 397) ^ (int)AutoUploadToWebPortalStrategy;
					hashCode = (hashCode * 397) ^ RejectNestedArchiveThreshold;
					return hashCode;
				}
			}
			#endregion
		}
	}
}
