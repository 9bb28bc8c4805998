/*
 * Keeps an ordered list of SMTP headers for a message or part. Lookup by name ignores case, typed
 * access through header definitions parses raw values on demand, and edits set the Changed flag.
 * Parse fills the list from raw lines, folds continuation lines and keeps each header's original
 * lines so that SerializeAsync and Size can reuse them; it then clears Changed. Add inserts at the
 * front, so the newest header wins first-match lookups, while Parse, Import and the constructor
 * append at the end. Typed properties for content type, transfer encoding, disposition and an
 * attachment id sit on top of these lookups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using InfiniTec.Collection.Generic;
using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Net.Smtp
{
	public sealed class SmtpHeaderCollection : IEnumerable<SmtpHeader>
	{
		private const string EvdaDorAttachmentId = "X-EvdaDor-AttachmentID";
		/// <summary>
		/// The name is the shortest run of non-colon characters before the first colon, and the
		/// value is everything after that colon and any following whitespace. For example,
		/// "Subject:  Hi" gives name "Subject" and value "Hi", while ":x" matches with an empty
		/// name.
		/// </summary>
		private static readonly Regex _HeaderLineRegex = new Regex(@"^(?<name>[^:]*?):\s*(?<value>.*)", RegexOptions.ExplicitCapture | RegexOptions.Compiled | RegexOptions.CultureInvariant);
		private bool _HeadersWereParsed;
		/// <summary>
		/// Order matters because every single-header lookup returns the first name match.
		/// </summary>
		private readonly List<SmtpHeader> _Headers = new List<SmtpHeader>();

		#region Init

		public SmtpHeaderCollection()
		{
			ProcessingInstructions = new ProcessingInstructionCollection();
		}

		/// <summary>
		/// The headers are appended in the given order and Changed stays false.
		/// </summary>
		public SmtpHeaderCollection(IEnumerable<SmtpHeader> headers) : this()
		{
			_Headers.AddRange(headers);
		}
		#endregion

		public ContentTypeSmtpHeader ContentType
		{
			get
			{
				// A missing header yields a fresh text/plain header that is not added to the list.
				if (!TryGetHeader(WellKnownHeaders.ContentType, out ContentTypeSmtpHeader header))
				{
					return new ContentTypeSmtpHeader("text/plain");
				}

				return header;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException(nameof(value));
				}

				if (value == ContentType)
				{
					return;
				}

				// Removes every Content-Type header, not only the first one, so exactly one
				// remains after the append.
				RemoveAll((s) => s.Equals(WellKnownHeaders.ContentType.Name, StringComparison.OrdinalIgnoreCase));
				_Headers.Add(value);
			}
		}

		public TransferEncoding TransferEncoding
		{
			get
			{
				// Falls back to TransferEncodingSmtpHeader.Default when no such header is present.
				TransferEncodingSmtpHeader header = TryGetHeader(WellKnownHeaders.TransferEncoding, out TransferEncodingSmtpHeader result) ? result : TransferEncodingSmtpHeader.Default;

				return header.TransferEncoding;
			}
			set
			{
				if (value == TransferEncoding)
				{
					return;
				}

				TransferEncodingSmtpHeader transferEncodingSmtpHeader = new TransferEncodingSmtpHeader(value);
				RemoveAll((s) => s.Equals(WellKnownHeaders.TransferEncoding.Name, StringComparison.OrdinalIgnoreCase));
				_Headers.Add(transferEncodingSmtpHeader);
			}
		}

		public ContentDispositionSmtpHeader ContentDisposition
		{
			get
			{
				if (!TryGetHeader(WellKnownHeaders.ContentDisposition, out ContentDispositionSmtpHeader header))
				{
					// A missing header yields a new empty disposition header that is not stored.
					return new ContentDispositionSmtpHeader();
				}

				return header;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException(nameof(value));
				}

				if (value == ContentDisposition)
				{
					return;
				}

				RemoveAll((s) => s.Equals(WellKnownHeaders.ContentDisposition.Name, StringComparison.OrdinalIgnoreCase));
				_Headers.Add(value);
			}
		}

		/// <summary>
		/// For example, a received header with lines of 20 and 10 characters counts 34. A header
		/// without original lines counts only its raw value length, not its name.
		/// </summary>
		public long Size => _Headers.Sum(
			s => s.OriginalHeaderLines?.Sum(l => l.Length + 2)   // since we know the lines after receiving, we don't have to calculate them
				 ?? s.RawValue?.Length ?? 0
		);


		/// <summary>
		/// Gets or sets the Id used to track the exact attachment an X-EvdaDor-Banner belongs to
		/// </summary>
		public Guid? AttachmentId
		{
			get
			{
				// TakeFirst returns the header nearest the front, which is the most recently added
				// one. A value that is not a Guid gives null, just as a missing header does.
				if (!TryGetValue(EvdaDorAttachmentId, out string rawValue, MultipleHeaderHandling.TakeFirst))
				{
					return null;
				}
				if (!Guid.TryParse(rawValue, out Guid headerValue))
				{
					return null;
				}
				return headerValue;
			}
			set
			{
				if (!value.HasValue)
				{
					// Null removes all attachment-id headers, whatever their casing.
					RemoveAll(x => string.Equals(x, EvdaDorAttachmentId, StringComparison.OrdinalIgnoreCase));
					return;
				}
				// Overwrite removes every existing attachment-id header before inserting the new
				// one at the front.
				Add(new GuidSmtpHeader(EvdaDorAttachmentId, value.Value), DuplicateHeaderOption.Overwrite);
			}
		}

		/// <summary>
		/// Set by Add, by RemoveAll when something was removed, and by Import. Cleared by Parse
		/// through ResetChanged.
		/// </summary>
		public bool Changed { get; private set; }

		public IEnumerator<SmtpHeader> GetEnumerator()
		{
			return _Headers.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Add([NotNull] string name, string value, DuplicateHeaderOption duplicateHeaderHandling = DuplicateHeaderOption.Merge, LineBreakHandling lineBreakHandling = LineBreakHandling.Soft)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException(nameof(name));
			}

			// The Append merge option governs how this header combines with an existing one when
			// duplicateHeaderHandling is Merge.
			SimpleSmtpHeader header = new SimpleSmtpHeader(name, value, SmtpHeaderMergeOption.Append, lineBreakHandling);
			Add(header, duplicateHeaderHandling);
		}

		/// <exception cref="InvalidEnumArgumentException">
		///     The value of <paramref name="duplicateHeaderHandling"/> is invalid.
		/// </exception>
		public void Add([NotNull] SmtpHeader header, DuplicateHeaderOption duplicateHeaderHandling = DuplicateHeaderOption.Merge)
		{
			if (header == null)
			{
				throw new ArgumentNullException(nameof(header));
			}

			// Only the first existing match is considered. With Merge, any further headers of the
			// same name stay in the list.
			if (TryGetHeader(header.Name, out SmtpHeader existingHeader))
			{
				switch (duplicateHeaderHandling)
				{
					// None keeps the existing header and adds the new one in front of it.
					case DuplicateHeaderOption.None:
						break;
					case DuplicateHeaderOption.DoNotAdd:
						return;
					case DuplicateHeaderOption.Merge:
						// Merge returns the combined header, which replaces the one it was built
						// from.
						header = header.Merge(existingHeader);
						_Headers.Remove(existingHeader);
						break;
					case DuplicateHeaderOption.Overwrite:
						RemoveAll((s) => s.Equals(header.Name, StringComparison.OrdinalIgnoreCase));

						break;
					default:
						throw new InvalidEnumArgumentException(nameof(duplicateHeaderHandling), (int) duplicateHeaderHandling, typeof(DuplicateHeaderOption));
				}
			}

			// Inserting at the front makes the newest header win lookups, because TryGetHeader
			// returns the first name match. With None an existing header of the same name stays in
			// the list behind the new one. With Merge the merged result replaces the existing
			// header.
			_Headers.Insert(0, header);
			Changed = true;
		}
		/// <summary>
		/// Gets all headers with the given name. The headers are merged, separated by <paramref name="mergeSeparator"/>, when <paramref name="multipleHeaderHandling"/> is <see cref="MultipleHeaderHandling.Merge"/>.
		/// </summary>
		/// <param name="name">Name of the header</param>
		/// <param name="value">The values of the headers</param>
		/// <param name="multipleHeaderHandling">Indicates if the headers will be taken or merged.</param>
		/// <param name="mergeSeparator">Seperator used when merging the headers.</param>
		public bool TryGetValue([NotNull] string name, out string value, MultipleHeaderHandling multipleHeaderHandling = MultipleHeaderHandling.Merge, string mergeSeparator = " ")
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException(nameof(name));
			}

			// Matches come back in list order, so headers added through Add come before parsed
			// ones.
			if (TryGetHeaders(name, out IReadOnlyCollection<SmtpHeader> headers))
			{
				switch (multipleHeaderHandling)
				{
					case MultipleHeaderHandling.TakeFirst:
						value = headers.First().RawValue;
						break;
					case MultipleHeaderHandling.TakeLast:
						value = headers.Last().RawValue;
						break;
					case MultipleHeaderHandling.Merge:
						// For example, values "a" and "b" with the default separator give "a b".
						value = headers.Select(e => e.RawValue).Join(mergeSeparator);
						break;
					default:
						throw new InvalidEnumArgumentException(nameof(multipleHeaderHandling), (int)multipleHeaderHandling, typeof(MultipleHeaderHandling));
				}

				return true;
			}

			value = null;
			return false;
		}

		public T GetHeader<T>(ISmtpHeaderDefinition<T> headerDefinition) where T : SmtpHeader
		{
			if (TryGetHeader(headerDefinition, out T result))
			{
				return result;
			}

			// Unlike TryGetHeader, a missing header is an error here.
			throw new InvalidOperationException("A header with the name " + headerDefinition.Name + " could not be found.");
		}

		public TResult GetHeaderValueOrDefault<THeader, TResult>([NotNull] ISmtpHeaderDefinition<THeader> headerDefinition, [NotNull] Func<THeader, TResult> selector, TResult defaultValue = default(TResult)) where THeader : SmtpHeader
		{
			if (headerDefinition == null)
			{
				throw new ArgumentNullException(nameof(headerDefinition));
			}

			if (selector == null)
			{
				throw new ArgumentNullException(nameof(selector));
			}

			if (TryGetHeader(headerDefinition, out THeader result))
			{
				return selector(result);
			}

			return defaultValue;
		}
		public bool Contains<T>([NotNull] ISmtpHeaderDefinition<T> headerDefinition) where T : SmtpHeader
		{
			if (headerDefinition == null)
			{
				throw new ArgumentNullException(nameof(headerDefinition));
			}

			// Only the name is checked. Nothing is parsed or converted.
			return TryGetHeader(headerDefinition.Name, out _);
		}

		public bool TryGetHeader<T>([NotNull] ISmtpHeaderDefinition<T> headerDefinition, out T result) where T : SmtpHeader
		{
			if (headerDefinition == null)
			{
				throw new ArgumentNullException(nameof(headerDefinition));
			}

			if (!TryGetHeader(headerDefinition.Name, out SmtpHeader header))
			{
				result = null;
				return false;
			}

			// A stored header that is already a T is returned as is. Otherwise a new T is parsed
			// from the raw value on each call and carries the original lines for Size and
			// serialization. That object is not stored, so changing it leaves the collection
			// untouched.
			if ((result = header as T) == null)
			{
				result = headerDefinition.Parse(header.RawValue);
				result.SetOriginalHeaderLines(header.OriginalHeaderLines);
			}

			return true;
		}

		public bool TryGetHeaders<T>([NotNull] ISmtpHeaderDefinition<T> headerDefinition, out IReadOnlyCollection<T> result) where T : SmtpHeader
		{
			if (headerDefinition == null)
			{
				throw new ArgumentNullException(nameof(headerDefinition));
			}

			if (!TryGetHeaders(headerDefinition.Name, out IReadOnlyCollection<SmtpHeader> headers))
			{
				result = null;
				return false;
			}

			// Each match is converted the same way as in the single-header overload, and the
			// result keeps list order.
			List<T> list = new List<T>();
			foreach (SmtpHeader header in headers)
			{
				T newHeader = header as T;
				if (newHeader == null)
				{
					newHeader = headerDefinition.Parse(header.RawValue);
					newHeader.SetOriginalHeaderLines(header.OriginalHeaderLines);
				}

				list.Add(newHeader);
			}

			result = list.ToArray();
			return true;
		}

		public bool TryGetHeader(string name, out SmtpHeader result)
		{
			// Returns the first match by case-insensitive name.
			result = _Headers.FirstOrDefault(h => name.Equals(h.Name, StringComparison.OrdinalIgnoreCase));

			return result != null;
		}

		public bool TryGetHeaders(string name, out IReadOnlyCollection<SmtpHeader> result)
		{
			result = _Headers.Where(h => name.Equals(h.Name, StringComparison.OrdinalIgnoreCase)).MaterializeIfRequired();

			// False when nothing matches, yet result is still assigned.
			return result.Any();
		}
		/// <summary>
		/// Retrieves the value of the header with the given name
		/// </summary>
		/// <param name="headerDefinition">HeaderCollection to whose name the value will be returned</param>
		/// <param name="defaultValue">Value that will be returned if the header isn't present inside this collection</param>
		public T GetValueOrDefault<T>([NotNull] ISmtpHeaderDefinition<T> headerDefinition, T defaultValue = null) where T : SmtpHeader
		{
			if (headerDefinition == null)
			{
				throw new ArgumentNullException(nameof(headerDefinition));
			}

			// Returns the typed header object itself, not its raw value.
			if (!TryGetHeader(headerDefinition, out T result))
			{
				return defaultValue;
			}

			return result;
		}
		public string GetValueOrDefault([NotNull] string name, string defaultValue = null)
		{
			// The identity parser returns the first matching raw value unchanged.
			return GetValueOrDefault(name, s => s, defaultValue);
		}

		public IEnumerable<string> GetAllOrDefault([NotNull] string name, string defaultValue = null)
		{
			return GetAllOrDefault(name, s => s, defaultValue);
		}

		public IEnumerable<T> GetAllOrDefault<T>([NotNull] string name, Func<string, T> parser, T defaultValue = default(T))
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException(nameof(name));
			}

			// The query is lazy and reflects the list at enumeration time. With no match it yields
			// one item, defaultValue, so the sequence is never empty.
			return _Headers.Where(h => name.Equals(h.Name, StringComparison.OrdinalIgnoreCase)).Select(h => parser(h.RawValue)).DefaultIfEmpty(defaultValue);
		}

		public T GetValueOrDefault<T>([NotNull] string name, [NotNull] Func<string, T> parser, T defaultValue = default(T))
		{
			if (parser == null)
			{
				throw new ArgumentNullException(nameof(parser));
			}

			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException(nameof(name));
			}

			// Only the first match is parsed.
			if (!TryGetHeader(name, out SmtpHeader header))
			{
				return defaultValue;
			}

			return parser(header.RawValue);
		}

		public async Task SerializeAsync([NotNull] TextWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException(nameof(writer));
			}

			// A parsed header reproduces its received lines verbatim. Other headers are serialized
			// afresh. No blank line is written after the block.
			foreach (string line in _Headers.SelectMany(header =>
					header.OriginalHeaderLines ?? header.Serialize()))
			{
				await writer.WriteLineAsync(line);
			}
		}

		internal void Parse(IEnumerable<string> lines)
		{
			if (lines == null)
			{
				throw new ArgumentNullException(nameof(lines));
			}

			// Set before any line is read, so the flag is set even when the input is empty.
			_HeadersWereParsed = true;

			// A null name means no header is pending. Text is gathered in value until the next
			// header line flushes it.
			string name = null;
			StringBuilder value = new StringBuilder();
			List<string> originalHeaderLines = new List<string>();

			foreach (string line in lines)
			{
				// An empty line ends the header block, and the remaining lines are ignored.
				if (string.IsNullOrEmpty(line))
				{
					break;
				}

				if (IsContinuedValue(line))
				{
					// A continuation line with no pending header, for example one at the start or
					// after an unmatched line, is dropped.
					if (!name.IsNullOrEmpty())
					{
						if (value.Length > 0)
						{
							value.Append(" ");
						}

						// Only the first whitespace character is stripped, and pieces are joined
						// by one space. "Subject: Hello" followed by " world" gives "Hello world".
						value.Append(line, 1, line.Length - 1);
						originalHeaderLines.Add(line);
					}
				}
				else
				{
					// Flushes the previous header before starting a new one. On the first header
					// line, name is null and ParseHeader does nothing.
					ParseHeader(name, value.ToString(), originalHeaderLines);
					originalHeaderLines = new List<string> { line };

					Match result = _HeaderLineRegex.Match(line);
					Group nameGroup = result.Groups["name"];

					name = nameGroup.Value;

					value.Length = 0;
					// A line without a colon, or with nothing before it, clears name so that its
					// continuation lines are skipped too.
					if (nameGroup.Success && !string.IsNullOrEmpty(name))
					{
						value.Append(result.Groups["value"].Value);
					}
					else
					{
						name = null;
					}
				}
			}

			// Flushes the last header, which no following header line has closed.
			ParseHeader(name, value.ToString(), originalHeaderLines);

			// Loading the received headers does not count as a change.
			ResetChanged();

			bool IsContinuedValue(string s)
			{
				return s.Length > 0 && char.IsWhiteSpace(s, 0);
			}
		}
		public void ExtractProcessingInstructions([NotNull] Func<SmtpHeaderCollection, IEnumerable<ProcessingInstruction>> processingInstructionsExtractor)
		{
			if (processingInstructionsExtractor == null)
			{
				throw new ArgumentNullException(nameof(processingInstructionsExtractor));
			}

			// Duplicates in the extracted set are dropped first, and instructions already present
			// are skipped, so each one is held at most once.
			foreach (ProcessingInstruction processingInstruction in processingInstructionsExtractor(this).Distinct())
			{
				if (!ProcessingInstructions.Contains(processingInstruction))
				{
					ProcessingInstructions.Add(processingInstruction);
				}
			}
		}
		private void ParseHeader(string name, string value, IReadOnlyCollection<string> originalHeaderLines)
		{
			if (name.IsNullOrEmpty())
			{
				return;
			}

			// SmtpHeader.ParseHeader builds the header object. Appending keeps the received order.
			_Headers.Add(SmtpHeader.ParseHeader(name, value, originalHeaderLines));
		}

		internal static bool IsHeaderLine(string line)
		{
			if (line == null)
			{
				throw new ArgumentNullException(nameof(line));
			}

			// True for any line that contains a colon, including ":x", which Parse then ignores
			// because the name is empty.
			return _HeaderLineRegex.IsMatch(line);
		}
		
		public ProcessingInstructionCollection ProcessingInstructions { get; private set; }

		public void Import([NotNull] SmtpHeaderCollection headers, ContentTypeAndDispositionImportBehavior importBehavior = ContentTypeAndDispositionImportBehavior.ReplaceExisting)
		{
			if (headers == null)
			{
				throw new ArgumentNullException(nameof(headers));
			}

			// Processing instructions are merged before any header moves.
			ProcessingInstructions.Import(headers.ProcessingInstructions);

			IEnumerable<SmtpHeader> headersToImport;
			switch (importBehavior)
			{
				case ContentTypeAndDispositionImportBehavior.KeepExisting:
					// KeepExisting removes all own headers except those whose names start with the
					// Content-Disposition, Content-Type or transfer-encoding names. It then
					// imports everything else from the source.
					RemoveAll((s) => !s.StartsWith(WellKnownHeaders.ContentDisposition.Name, StringComparison.OrdinalIgnoreCase) &&
									 !s.StartsWith(WellKnownHeaders.ContentType.Name, StringComparison.OrdinalIgnoreCase) &&
									 !s.StartsWith(WellKnownHeaders.TransferEncoding.Name, StringComparison.OrdinalIgnoreCase));

					headersToImport = headers.Where(s =>
											!WellKnownHeaders.IsWellknownMessageHeader(s.Name, WellKnownHeaders.ContentDisposition.Name) &&
											!WellKnownHeaders.IsWellknownMessageHeader(s.Name, WellKnownHeaders.ContentType.Name) &&
											!WellKnownHeaders.IsWellknownMessageHeader(s.Name, WellKnownHeaders.TransferEncoding.Name));
					break;
				case ContentTypeAndDispositionImportBehavior.ReplaceExisting:
					// ReplaceExisting takes every source header and also the source's detected
					// content type.
					headersToImport = headers;
					DetectedContentType = headers.DetectedContentType;
					break;
				default:
					throw new InvalidEnumArgumentException(nameof(importBehavior), (int)importBehavior, typeof(ContentTypeAndDispositionImportBehavior));
			}

			IReadOnlyCollection<SmtpHeader> materializedHeadersToImport = headersToImport.MaterializeIfRequired();
			// Removes one existing header per incoming header of that name. For example, two
			// incoming Received headers against three existing ones leave one old Received in
			// place.
			foreach (SmtpHeader toRemove in materializedHeadersToImport)
			{
				if (TryGetHeader(toRemove.Name, out SmtpHeader existingHeader))
				{
					_Headers.Remove(existingHeader);
				}
			}

			foreach (SmtpHeader toAdd in materializedHeadersToImport)
			{
				// The source's header objects are appended as is, so both collections hold the
				// same instances.
				_Headers.Add(toAdd);
			}

			Changed = true;

			// No need to use DuplicateHeaderOption because we removed them above

			if (importBehavior == ContentTypeAndDispositionImportBehavior.KeepExisting)
			{
				return;
			}

			// When the source lacks them, its getters return defaults. Disposition and type are
			// then written as a fresh empty disposition and text/plain, overwriting ours.
			TransferEncoding = headers.TransferEncoding;
			Add(headers.ContentDisposition, DuplicateHeaderOption.Overwrite);
			Add(headers.ContentType, DuplicateHeaderOption.Overwrite);

			Changed = true;
		}

		public void RemoveAll([InstantHandle] Func<string, bool> predicate)
		{
			// ToArray takes a snapshot first, so removing from _Headers does not disturb the
			// enumeration. Changed is set only when at least one header goes.
			foreach (SmtpHeader header in this.Where(header => predicate(header.Name)).ToArray())
			{
				_Headers.Remove(header);
				Changed = true;
			}
		}

		public SmtpHeaderCollection CreateCopy()
		{
			return DeepClone();
		}

		internal SmtpHeaderCollection DeepClone()
		{
			// Changed is not copied, so the clone starts unchanged. The header objects are the
			// same instances, added to a new list.
			SmtpHeaderCollection clone = new SmtpHeaderCollection
			{
				_HeadersWereParsed = _HeadersWereParsed,
				DetectedContentType = DetectedContentType
			};

			_Headers.Foreach(header => clone._Headers.Add(header));
			// Each instruction is added to the clone's own new ProcessingInstructionCollection.
			ProcessingInstructions.Foreach(clone.ProcessingInstructions.Add);

			return clone;
		}

		internal void SetDetectedContentType(ContentTypeSmtpHeader detectedMediaType)
		{
			DetectedContentType = detectedMediaType;
		}
		/// <summary>
		/// Null unless set through SetDetectedContentType, Import with ReplaceExisting or
		/// DeepClone.
		/// </summary>
		public ContentTypeSmtpHeader DetectedContentType { get; private set; }

		/// <summary>
		/// Parse calls this after loading the received lines.
		/// </summary>
		internal void ResetChanged()
		{
			Changed = false;
		}
	}
}
