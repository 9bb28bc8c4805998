// Stand-in for EVO's Word-to-PDF converter: a PDF holding the text of a Word (.docx) document.
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using EvoPdf;

namespace EvoWordToPdf
{
	public class WordToPdfConverter
	{
		private const string WordNamespace = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

		/// <summary>
		/// Kept as given; the stand-in checks no licence.
		/// </summary>
		public string LicenseKey { get; set; }

		/// <summary>
		/// Reads the paragraphs of word/document.xml and writes them as lines of a PDF to output. Input that is not
		/// an Office Open XML package (e.g. the binary .doc format) throws InvalidDataException.
		/// </summary>
		public void ConvertWordStreamToStream(Stream wordStream, Stream outputPdfStream)
		{
			TextPages.WriteDocument(ReadText(wordStream), outputPdfStream);
		}

		internal static string ReadText(Stream wordStream)
		{
			using (var package = OfficePackage.Open(wordStream))
			using (XmlReader reader = OfficePackage.OpenXml(package, "word/document.xml"))
			{
				var text = new StringBuilder();
				while (reader.Read())
				{
					if (reader.NamespaceURI != WordNamespace)
						continue;

					if (reader.NodeType == XmlNodeType.Element)
					{
						switch (reader.LocalName)
						{
							case "t":
								if (!reader.IsEmptyElement)
									text.Append(reader.ReadElementContentAsString());
								break;
							case "tab":
								text.Append('\t');
								break;
							case "br":
							case "cr":
								text.Append('\n');
								break;
						}
					}
					else if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName == "p")
					{
						text.Append('\n');
					}
				}
				return text.ToString();
			}
		}
	}
}
