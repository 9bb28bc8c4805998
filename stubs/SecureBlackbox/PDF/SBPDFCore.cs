// Replaces SecureBlackbox's SBPDFCore unit: the PDF object classes, as views over PDFsharp's objects. Data gives an
// object in PDF syntax (as PDFsharp writes it, streams left out).
using System.Collections.Generic;
using System.IO;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.Filters;

namespace SBPDFCore
{
	/// <summary>
	/// Any PDF object of a document.
	/// </summary>
	public class TElPDFObject
	{
		internal TElPDFObject(SBPDF.TElPDFDocument document, PdfItem item)
		{
			Document = document;
			Item = item;
		}

		internal SBPDF.TElPDFDocument Document { get; }

		internal PdfItem Item { get; }

		/// <summary>
		/// The object in PDF syntax; an indirect object with its "n g obj ... endobj" frame.
		/// </summary>
		public byte[] Data
		{
			get
			{
				using (var stream = new MemoryStream())
				{
					Document.Pdf.Internals.WriteObject(stream, Item);
					return stream.ToArray();
				}
			}
		}

		/// <summary>
		/// Wraps a PDFsharp item in the class matching its kind.
		/// </summary>
		internal static TElPDFObject Create(SBPDF.TElPDFDocument document, PdfItem item)
		{
			switch (item)
			{
				case PdfReference reference:
					return new TElPDFRef(document, reference);
				case PdfArray array:
					return new TElPDFArray(document, array);
				case PdfDictionary dictionary when dictionary.Stream != null:
					return new TElPDFStream(document, dictionary);
				case PdfDictionary dictionary:
					return new TElPDFDictionary(document, dictionary);
				default:
					return new TElPDFObject(document, item);
			}
		}
	}

	/// <summary>
	/// A reference ("n g R") to an indirect object.
	/// </summary>
	public class TElPDFRef : TElPDFObject
	{
		internal TElPDFRef(SBPDF.TElPDFDocument document, PdfReference reference)
			: base(document, reference)
		{
		}

		internal PdfReference Reference => (PdfReference)Item;

		/// <summary>
		/// The indirect object referred to, or null when the reference points nowhere.
		/// </summary>
		public TElPDFIndirectObject Obj => Reference.Value == null ? null : new TElPDFIndirectObject(Document, Reference.Value);
	}

	/// <summary>
	/// An indirect object; Obj is its value.
	/// </summary>
	public class TElPDFIndirectObject : TElPDFObject
	{
		internal TElPDFIndirectObject(SBPDF.TElPDFDocument document, PdfObject value)
			: base(document, value)
		{
		}

		public TElPDFObject Obj => Create(Document, Item);
	}

	/// <summary>
	/// A PDF array; removing an element changes the document.
	/// </summary>
	public class TElPDFArray : TElPDFObject
	{
		internal TElPDFArray(SBPDF.TElPDFDocument document, PdfArray array)
			: base(document, array)
		{
		}

		internal PdfArray Array => (PdfArray)Item;

		public int Count => Array.Elements.Count;

		public TElPDFObject this[int index] => Create(Document, Array.Elements[index]);

		public void Remove(TElPDFObject item)
		{
			Array.Elements.Remove(item.Item);
		}
	}

	/// <summary>
	/// A PDF dictionary, indexed by the position of its entries; removing a value removes its entry.
	/// </summary>
	public class TElPDFDictionary : TElPDFObject
	{
		internal TElPDFDictionary(SBPDF.TElPDFDocument document, PdfDictionary dictionary)
			: base(document, dictionary)
		{
		}

		internal PdfDictionary Dictionary => (PdfDictionary)Item;

		public int Count => Dictionary.Elements.Count;

		/// <summary>
		/// The value of the entry at the index, in the dictionary's key order.
		/// </summary>
		public TElPDFObject this[int index] => Create(Document, Dictionary.Elements[new List<string>(Dictionary.Elements.Keys)[index]]);

		public void Remove(TElPDFObject value)
		{
			foreach (string key in new List<string>(Dictionary.Elements.Keys))
			{
				if (ReferenceEquals(Dictionary.Elements[key], value.Item))
					Dictionary.Elements.Remove(key);
			}
		}
	}

	/// <summary>
	/// A stream object: Stream is its content as stored, DecompressedStream with its filters undone.
	/// </summary>
	public class TElPDFStream : TElPDFDictionary
	{
		internal TElPDFStream(SBPDF.TElPDFDocument document, PdfDictionary dictionary)
			: base(document, dictionary)
		{
		}

		public byte[] Stream => Dictionary.Stream.Value;

		/// <summary>
		/// Throws when a filter cannot be undone, as TElPDFStreamExtensions expects; the stored stream is left as it is.
		/// </summary>
		public byte[] DecompressedStream
		{
			get
			{
				PdfItem filter = Dictionary.Elements["/Filter"];
				if (filter == null)
					return Dictionary.Stream.Value;
				return Filtering.Decode(Dictionary.Stream.Value, filter, Dictionary.Elements["/DecodeParms"])
					?? throw new InvalidDataException("The stream's filters cannot be undone.");
			}
		}
	}

	/// <summary>
	/// The indirect objects of a document as references; removing one drops it and every reference to it.
	/// </summary>
	public class TElPDFObjectList
	{
		private readonly SBPDF.TElPDFDocument _Document;
		private readonly List<PdfReference> _References;

		internal TElPDFObjectList(SBPDF.TElPDFDocument document, IEnumerable<PdfReference> references)
		{
			_Document = document;
			_References = new List<PdfReference>(references);
		}

		public int Count => _References.Count;

		public TElPDFObject this[int index] => new TElPDFRef(_Document, _References[index]);

		public void Remove(TElPDFObject item)
		{
			if (item is TElPDFRef reference && _References.Remove(reference.Reference))
				_Document.RemoveIndirectObject(reference.Reference);
		}
	}
}
