using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using JetBrains.Annotations;

using Brarebex.EvdaDor.Net.Smtp;

namespace Brarebex.EvdaDor.Mime.Detection
{
	/// <summary>
	/// Detects the media type of content from its first bytes, independent of the declared type or file name.
	/// </summary>
	public static class MimeDetection
	{
		/// <summary>
		/// The number of bytes read for detection.
		/// </summary>
		private const int SampleSize = 64 * 1024;

		/// <summary>
		/// Text content is searched for URLs up to this size.
		/// </summary>
		private const int UrlScanSize = 1024 * 1024;

		private const string OctetStream = "application/octet-stream";

		private static readonly Regex UrlRegex = new Regex(
			@"\b(?:https?|ftp)://[^\s""'<>()\[\]{}]+",
			RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

		private static readonly (byte[] Signature, int Offset, string MediaType)[] Signatures =
		{
			(new byte[] { 0x25, 0x50, 0x44, 0x46, 0x2D }, 0, "application/pdf"),
			(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, "image/png"),
			(new byte[] { 0xFF, 0xD8, 0xFF }, 0, "image/jpeg"),
			(new byte[] { 0x47, 0x49, 0x46, 0x38, 0x37, 0x61 }, 0, "image/gif"),
			(new byte[] { 0x47, 0x49, 0x46, 0x38, 0x39, 0x61 }, 0, "image/gif"),
			(new byte[] { 0x42, 0x4D }, 0, "image/bmp"),
			(new byte[] { 0x49, 0x49, 0x2A, 0x00 }, 0, "image/tiff"),
			(new byte[] { 0x4D, 0x4D, 0x00, 0x2A }, 0, "image/tiff"),
			(new byte[] { 0x00, 0x00, 0x01, 0x00 }, 0, "image/x-icon"),
			(new byte[] { 0x1F, 0x8B }, 0, "application/gzip"),
			(new byte[] { 0x52, 0x61, 0x72, 0x21, 0x1A, 0x07 }, 0, "application/x-rar-compressed"),
			(new byte[] { 0x37, 0x7A, 0xBC, 0xAF, 0x27, 0x1C }, 0, "application/x-7z-compressed"),
			(new byte[] { 0x42, 0x5A, 0x68 }, 0, "application/x-bzip2"),
			(new byte[] { 0xFD, 0x37, 0x7A, 0x58, 0x5A, 0x00 }, 0, "application/x-xz"),
			(new byte[] { 0x75, 0x73, 0x74, 0x61, 0x72 }, 257, "application/x-tar"),
			(new byte[] { 0x78, 0x9F, 0x3E, 0x22 }, 0, "application/ms-tnef"),
			(new byte[] { 0x4D, 0x5A }, 0, "application/x-msdownload"),
			(new byte[] { 0x7F, 0x45, 0x4C, 0x46 }, 0, "application/x-elf"),
			(new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 }, 0, "application/x-ole-storage"),
			(new byte[] { 0x7B, 0x5C, 0x72, 0x74, 0x66 }, 0, "application/rtf"),
			(new byte[] { 0x49, 0x44, 0x33 }, 0, "audio/mpeg"),
			(new byte[] { 0x4F, 0x67, 0x67, 0x53 }, 0, "application/ogg"),
			(new byte[] { 0x2D, 0x2D, 0x2D, 0x2D, 0x2D, 0x42, 0x45, 0x47, 0x49, 0x4E, 0x20, 0x50, 0x47, 0x50 }, 0, "application/pgp-encrypted"),
		};

		private static Func<string, bool> _IsExternalDomain;

		/// <summary>
		/// Sets up the detectors. <paramref name="isExternalDomain"/> tells the hosts whose URLs are reported; URLs of other
		/// hosts belong to the installation and are left out. The mail address check, the callback for started child
		/// processes and the licence keys are for detectors that run outside this class; none is in this build.
		/// </summary>
		public static void InitializeDetectors([NotNull] Func<string, bool> isMailAddress, [NotNull] Func<string, bool> isExternalDomain, [CanBeNull] Action<Process> childProcessStarted, [CanBeNull] IEnumerable<string> licenceKeys, [CanBeNull] InfiniTec.Diagnostics.Trace trace)
		{
			_IsExternalDomain = isExternalDomain ?? throw new ArgumentNullException(nameof(isExternalDomain));
		}

		/// <summary>
		/// Detects the media type of the content from the current position of <paramref name="stream"/>.
		/// A seekable stream is put back to that position afterwards.
		/// </summary>
		/// <returns>The media type, "application/octet-stream" when it is not known.</returns>
		[NotNull]
		public static string DetectMimeType([NotNull] Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException(nameof(stream));
			}

			return Detect(ReadSample(stream, SampleSize));
		}

		/// <summary>
		/// Detects the media type of the content and, for text, the URLs it contains. The content is
		/// read from the current position of <paramref name="stream"/>; a seekable stream is put back
		/// to that position afterwards.
		/// </summary>
		/// <returns>The media type and the URLs found, which are empty for content that is not text.</returns>
		[NotNull]
		public static Tuple<string, IEnumerable<Uri>> DetectMimeTypeAndUrls([NotNull] Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException(nameof(stream));
			}

			byte[] sample = ReadSample(stream, UrlScanSize);
			string mediaType = Detect(sample.Length > SampleSize ? sample.Take(SampleSize).ToArray() : sample);

			IEnumerable<Uri> urls = Enumerable.Empty<Uri>();
			if (MediaTypes.IsOfMediaType(mediaType, "text/"))
			{
				urls = FindUrls(DecodeText(sample));
			}

			return Tuple.Create(mediaType, urls);
		}

		private static byte[] ReadSample(Stream stream, int size)
		{
			long? position = stream.CanSeek ? stream.Position : (long?)null;
			var buffer = new byte[size];
			int total = 0;
			int read;
			while (total < size && (read = stream.Read(buffer, total, size - total)) > 0)
			{
				total += read;
			}

			if (position.HasValue)
			{
				stream.Position = position.Value;
			}

			Array.Resize(ref buffer, total);
			return buffer;
		}

		private static string Detect(byte[] sample)
		{
			if (sample.Length == 0)
			{
				return "text/plain";
			}

			if (StartsWith(sample, new byte[] { 0x50, 0x4B, 0x03, 0x04 }, 0) || StartsWith(sample, new byte[] { 0x50, 0x4B, 0x05, 0x06 }, 0))
			{
				return DetectZipBasedType(sample);
			}

			foreach (var (signature, offset, mediaType) in Signatures)
			{
				if (StartsWith(sample, signature, offset))
				{
					return mediaType;
				}
			}

			if (!IsText(sample))
			{
				return OctetStream;
			}

			return DetectTextType(DecodeText(sample));
		}

		/// <summary>
		/// Office Open XML and OpenDocument files are ZIP archives; they are told apart by the names of their entries.
		/// </summary>
		private static string DetectZipBasedType(byte[] sample)
		{
			string names = Encoding.ASCII.GetString(sample);
			if (names.Contains("mimetypeapplication/vnd.oasis.opendocument."))
			{
				int start = names.IndexOf("application/vnd.oasis.opendocument.", StringComparison.Ordinal);
				int end = start;
				while (end < names.Length && names[end] > 32 && names[end] < 127 && names[end] != 'P')
				{
					end++;
				}

				return names.Substring(start, end - start);
			}

			if (names.Contains("word/"))
			{
				return "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
			}

			if (names.Contains("xl/"))
			{
				return "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
			}

			if (names.Contains("ppt/"))
			{
				return "application/vnd.openxmlformats-officedocument.presentationml.presentation";
			}

			return "application/zip";
		}

		private static string DetectTextType(string text)
		{
			string start = text.TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
			if (start.StartsWith("%PDF-", StringComparison.Ordinal))
			{
				return "application/pdf";
			}

			if (start.StartsWith("{\\rtf", StringComparison.Ordinal))
			{
				return "application/rtf";
			}

			if (start.StartsWith("-----BEGIN PGP", StringComparison.Ordinal))
			{
				return "application/pgp-encrypted";
			}

			string head = start.Length > 2048 ? start.Substring(0, 2048) : start;
			if (head.StartsWith("<!DOCTYPE html", StringComparison.OrdinalIgnoreCase)
				|| head.IndexOf("<html", StringComparison.OrdinalIgnoreCase) >= 0
				|| head.IndexOf("<body", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				return "text/html";
			}

			if (head.StartsWith("<svg", StringComparison.OrdinalIgnoreCase) || head.StartsWith("<?xml", StringComparison.Ordinal) && head.IndexOf("<svg", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				return "image/svg+xml";
			}

			if (head.StartsWith("<?xml", StringComparison.Ordinal))
			{
				return "text/xml";
			}

			if (head.StartsWith("BEGIN:VCALENDAR", StringComparison.OrdinalIgnoreCase))
			{
				return "text/calendar";
			}

			if (head.StartsWith("BEGIN:VCARD", StringComparison.OrdinalIgnoreCase))
			{
				return "text/vcard";
			}

			return "text/plain";
		}

		/// <summary>
		/// Content counts as text when it has no NUL bytes and few control characters. UTF-16 with a
		/// byte order mark is text as well.
		/// </summary>
		private static bool IsText(byte[] sample)
		{
			if (StartsWith(sample, new byte[] { 0xFF, 0xFE }, 0) || StartsWith(sample, new byte[] { 0xFE, 0xFF }, 0))
			{
				return true;
			}

			int controlCharacters = 0;
			foreach (byte b in sample)
			{
				if (b == 0)
				{
					return false;
				}

				if (b < 32 && b != 9 && b != 10 && b != 13 && b != 12 && b != 27)
				{
					controlCharacters++;
				}
			}

			return controlCharacters * 100 <= sample.Length;
		}

		private static string DecodeText(byte[] sample)
		{
			if (StartsWith(sample, new byte[] { 0xFF, 0xFE }, 0))
			{
				return Encoding.Unicode.GetString(sample, 2, sample.Length - 2);
			}

			if (StartsWith(sample, new byte[] { 0xFE, 0xFF }, 0))
			{
				return Encoding.BigEndianUnicode.GetString(sample, 2, sample.Length - 2);
			}

			return Encoding.UTF8.GetString(sample);
		}

		private static IEnumerable<Uri> FindUrls(string text)
		{
			var urls = new List<Uri>();
			var seen = new HashSet<string>(StringComparer.Ordinal);
			foreach (Match match in UrlRegex.Matches(text))
			{
				string value = match.Value.TrimEnd('.', ',', ';', ':', '!', '?');
				if (seen.Add(value) && Uri.TryCreate(value, UriKind.Absolute, out Uri uri) && (_IsExternalDomain == null || _IsExternalDomain(uri.Host)))
				{
					urls.Add(uri);
				}
			}

			return urls;
		}

		private static bool StartsWith(byte[] data, byte[] signature, int offset)
		{
			if (data.Length < offset + signature.Length)
			{
				return false;
			}

			for (int i = 0; i < signature.Length; i++)
			{
				if (data[offset + i] != signature[i])
				{
					return false;
				}
			}

			return true;
		}
	}
}
