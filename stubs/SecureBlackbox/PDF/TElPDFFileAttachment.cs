// Replaces SecureBlackbox's PDF file attachment class over PDFsharp's object model.
using System.IO;
using PdfSharp.Pdf;

namespace SecureBlackbox.PDF
{
	/// <summary>
	/// A file embedded in a PDF document through its file specification (/EF /F or /UF).
	/// </summary>
	public class TElPDFFileAttachment
	{
		private readonly PdfDictionary _FileSpecification;

		internal TElPDFFileAttachment(PdfDictionary fileSpecification)
		{
			_FileSpecification = fileSpecification;
		}

		/// <summary>
		/// The file name the specification gives (/UF, else /F), or null.
		/// </summary>
		public string FileName
		{
			get
			{
				string name = _FileSpecification?.Elements.GetString("/UF");
				return string.IsNullOrEmpty(name) ? _FileSpecification?.Elements.GetString("/F") : name;
			}
		}

		/// <summary>
		/// Writes the decoded content of the embedded file; throws InvalidDataException when there is none.
		/// </summary>
		public void Save(Stream stream)
		{
			PdfDictionary embeddedFiles = _FileSpecification?.Elements.GetDictionary("/EF");
			PdfDictionary file = embeddedFiles?.Elements.GetDictionary("/F") ?? embeddedFiles?.Elements.GetDictionary("/UF");
			if (file?.Stream == null)
				throw new InvalidDataException("The file specification holds no embedded file.");

			byte[] content = file.Stream.UnfilteredValue;
			stream.Write(content, 0, content.Length);
		}
	}
}
