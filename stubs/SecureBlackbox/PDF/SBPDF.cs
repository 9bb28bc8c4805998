// Replaces SecureBlackbox's SBPDF unit: the PDF document class the disarm code walks, handing the reading, decrypting
// and writing on to PDFsharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using SBPDFCore;
using SecureBlackbox.PDF;

namespace SBPDF
{
	/// <summary>
	/// The unit's global functions.
	/// </summary>
	public static class __Global
	{
		public static bool Initialized { get; private set; }

		/// <summary>
		/// Registers the PDF classes; PDFsharp needs no set-up, so this only records the call.
		/// </summary>
		public static void Initialize()
		{
			Initialized = true;
		}
	}

	/// <summary>
	/// A PDF document opened on a stream and, on Close(true), written back to that stream. An encrypted document is
	/// read only by Decrypt, with the empty password (the callers give none); PDFsharp needs the owner password to
	/// change a document, so only documents whose owner password is empty can be decrypted.
	/// </summary>
	public class TElPDFDocument : IDisposable
	{
		/// <summary>
		/// An /Encrypt entry in a trailer (or cross-reference stream) dictionary.
		/// </summary>
		private static readonly Regex EncryptEntryPattern = new Regex("/Encrypt\\s*(<<|\\d+\\s+\\d+\\s+R)", RegexOptions.Compiled);

		private Stream _Stream;
		private byte[] _Content;

		internal PdfDocument Pdf { get; private set; }

		public bool Encrypted { get; private set; }

		public bool Decrypted { get; private set; }

		/// <summary>
		/// Reads the whole stream from its start. An encrypted document is left unread until Decrypt.
		/// </summary>
		public void Open(Stream stream)
		{
			Pdf = null;
			Decrypted = false;
			_Stream = stream;

			using (var content = new MemoryStream())
			{
				stream.Seek(0, SeekOrigin.Begin);
				stream.CopyTo(content);
				_Content = content.ToArray();
			}

			Encrypted = EncryptEntryPattern.IsMatch(Encoding.GetEncoding("ISO-8859-1").GetString(_Content));
			if (!Encrypted)
				Pdf = PdfReader.Open(new MemoryStream(_Content), PdfDocumentOpenMode.Modify);
		}

		/// <summary>
		/// Reads the encrypted document with the empty password; PDFsharp decrypts every object while reading and
		/// writes the document unencrypted. Throws PdfReaderException when the password does not open it for changes.
		/// </summary>
		public void Decrypt()
		{
			if (!Encrypted)
				throw new InvalidOperationException("The document is not encrypted.");

			Pdf = PdfReader.Open(new MemoryStream(_Content), string.Empty, PdfDocumentOpenMode.Modify);
			Decrypted = true;
		}

		/// <summary>
		/// The entries of the document catalog.
		/// </summary>
		public TElPDFDictionary DocumentCatalog => new TElPDFDictionary(this, Opened.Internals.Catalog);

		/// <summary>
		/// Every indirect object of the document, as references.
		/// </summary>
		public TElPDFObjectList DocumentRoot
		{
			get
			{
				var references = new List<PdfReference>();
				foreach (PdfObject pdfObject in Opened.Internals.GetAllObjects())
				{
					if (pdfObject.Reference != null)
						references.Add(pdfObject.Reference);
				}
				return new TElPDFObjectList(this, references);
			}
		}

		public int AttachedFileCount => GetAttachedFileEntries().Count;

		public TElPDFFileAttachment GetAttachedFile(int index)
		{
			var (names, position) = GetAttachedFileEntries()[index];
			return new TElPDFFileAttachment(names.Elements.GetDictionary(position + 1));
		}

		/// <summary>
		/// Takes the file out of the catalog's /EmbeddedFiles name tree (its name and its file specification).
		/// </summary>
		public void RemoveAttachedFile(int index)
		{
			var (names, position) = GetAttachedFileEntries()[index];
			names.Elements.RemoveAt(position + 1);
			names.Elements.RemoveAt(position);
		}

		/// <summary>
		/// Writes the document back to the stream it was opened on when save is true, then closes it.
		/// </summary>
		public void Close(bool save)
		{
			if (save && Pdf != null)
			{
				_Stream.SetLength(0);
				Pdf.Save(_Stream, false);
			}

			Pdf?.Dispose();
			Pdf = null;
		}

		public void Dispose()
		{
			Pdf?.Dispose();
			Pdf = null;
		}

		private PdfDocument Opened => Pdf ?? throw new InvalidOperationException(Encrypted ? "The document is encrypted and was not decrypted." : "The document is not open.");

		/// <summary>
		/// Drops an indirect object and every reference to it: the dictionary entries and array elements holding it.
		/// </summary>
		internal void RemoveIndirectObject(PdfReference reference)
		{
			var roots = new List<PdfItem>(Opened.Internals.GetAllObjects());
			roots.Add(Opened.Internals.Catalog);
			foreach (PdfItem root in roots)
				DropReferences(root, reference);

			if (reference.Value != null && reference.Value.Reference == reference)
				Opened.Internals.RemoveObject(reference.Value);
		}

		private static void DropReferences(PdfItem item, PdfReference reference)
		{
			if (item is PdfDictionary dictionary)
			{
				foreach (string key in new List<string>(dictionary.Elements.Keys))
				{
					PdfItem value = dictionary.Elements[key];
					if (IsReferenceTo(value, reference))
						dictionary.Elements.Remove(key);
					else if (value is PdfDictionary || value is PdfArray)
						DropReferences(value, reference);
				}
			}
			else if (item is PdfArray array)
			{
				for (int i = array.Elements.Count - 1; i >= 0; i--)
				{
					PdfItem value = array.Elements[i];
					if (IsReferenceTo(value, reference))
						array.Elements.RemoveAt(i);
					else if (value is PdfDictionary || value is PdfArray)
						DropReferences(value, reference);
				}
			}
		}

		private static bool IsReferenceTo(PdfItem item, PdfReference reference) => item is PdfReference other && other.ObjectID == reference.ObjectID;

		/// <summary>
		/// The (names array, position of the name) pairs of the catalog's /EmbeddedFiles name tree, leaves in order.
		/// </summary>
		private List<(PdfArray, int)> GetAttachedFileEntries()
		{
			var entries = new List<(PdfArray, int)>();
			PdfDictionary tree = Opened.Internals.Catalog.Elements.GetDictionary("/Names")?.Elements.GetDictionary("/EmbeddedFiles");
			if (tree != null)
				CollectNameTreeEntries(tree, entries, new HashSet<PdfDictionary>());
			return entries;
		}

		private static void CollectNameTreeEntries(PdfDictionary node, List<(PdfArray, int)> entries, HashSet<PdfDictionary> seen)
		{
			if (!seen.Add(node))
				return;

			PdfArray names = node.Elements.GetArray("/Names");
			if (names != null)
			{
				for (int position = 0; position + 1 < names.Elements.Count; position += 2)
					entries.Add((names, position));
			}

			PdfArray kids = node.Elements.GetArray("/Kids");
			if (kids != null)
			{
				for (int i = 0; i < kids.Elements.Count; i++)
				{
					PdfDictionary kid = kids.Elements.GetDictionary(i);
					if (kid != null)
						CollectNameTreeEntries(kid, entries, seen);
				}
			}
		}
	}
}
