// Stand-in for EVO's Excel-to-PDF converter: a PDF holding the cell values of an Excel (.xlsx) workbook.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using EvoPdf;

namespace EvoExcelToPdf
{
	public class ExcelToPdfConverter
	{
		private const string RelationshipNamespace = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

		/// <summary>
		/// Kept as given; the stand-in checks no licence.
		/// </summary>
		public string LicenseKey { get; set; }

		/// <summary>
		/// Writes each sheet as its name followed by one line per row, the cell values separated by tabs. Input that
		/// is not an Office Open XML package (e.g. the binary .xls format) throws InvalidDataException.
		/// </summary>
		public void ConvertExcelStreamToStream(Stream excelStream, Stream outputPdfStream)
		{
			TextPages.WriteDocument(ReadText(excelStream), outputPdfStream);
		}

		internal static string ReadText(Stream excelStream)
		{
			using (var package = OfficePackage.Open(excelStream))
			{
				List<string> sharedStrings = ReadSharedStrings(package);
				Dictionary<string, string> targets = ReadRelationshipTargets(package);
				var text = new StringBuilder();

				using (XmlReader workbook = OfficePackage.OpenXml(package, "xl/workbook.xml"))
				{
					while (workbook.Read())
					{
						if (workbook.NodeType != XmlNodeType.Element || workbook.LocalName != "sheet")
							continue;

						string id = workbook.GetAttribute("id", RelationshipNamespace);
						if (id == null || !targets.TryGetValue(id, out string target))
							continue;

						text.Append(workbook.GetAttribute("name")).Append('\n');
						using (XmlReader sheet = OfficePackage.OpenXml(package, target.StartsWith("/") ? target.Substring(1) : "xl/" + target))
							AppendRows(sheet, sharedStrings, text);
						text.Append('\n');
					}
				}

				return text.ToString();
			}
		}

		/// <summary>
		/// The strings of xl/sharedStrings.xml by index; each item joins the text of all its runs.
		/// </summary>
		private static List<string> ReadSharedStrings(ZipArchive package)
		{
			var strings = new List<string>();
			using (XmlReader reader = OfficePackage.OpenXml(package, "xl/sharedStrings.xml", false))
			{
				if (reader == null)
					return strings;

				StringBuilder item = null;
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "si")
						item = new StringBuilder();
					else if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "t" && item != null && !reader.IsEmptyElement)
						item.Append(reader.ReadString());
					else if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName == "si" && item != null)
						strings.Add(item.ToString());
				}
			}
			return strings;
		}

		/// <summary>
		/// Relationship id to target part, from xl/_rels/workbook.xml.rels.
		/// </summary>
		private static Dictionary<string, string> ReadRelationshipTargets(ZipArchive package)
		{
			var targets = new Dictionary<string, string>();
			using (XmlReader reader = OfficePackage.OpenXml(package, "xl/_rels/workbook.xml.rels"))
			{
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "Relationship")
						targets[reader.GetAttribute("Id")] = reader.GetAttribute("Target");
				}
			}
			return targets;
		}

		/// <summary>
		/// One line per row: shared strings (t="s") are looked up, inline strings read from is/t, other cells give
		/// their stored value.
		/// </summary>
		private static void AppendRows(XmlReader sheet, List<string> sharedStrings, StringBuilder text)
		{
			var row = new List<string>();
			string cellType = null;
			while (sheet.Read())
			{
				if (sheet.NodeType == XmlNodeType.Element)
				{
					switch (sheet.LocalName)
					{
						case "row":
							row.Clear();
							break;
						case "c":
							cellType = sheet.GetAttribute("t");
							break;
						case "v":
							if (sheet.IsEmptyElement)
								break;
							string value = sheet.ReadElementContentAsString();
							row.Add(cellType == "s" && int.TryParse(value, out int index) && index >= 0 && index < sharedStrings.Count ? sharedStrings[index] : value);
							break;
						case "t":
							if (cellType == "inlineStr" && !sheet.IsEmptyElement)
								row.Add(sheet.ReadElementContentAsString());
							break;
					}
				}
				else if (sheet.NodeType == XmlNodeType.EndElement && sheet.LocalName == "row")
				{
					text.Append(string.Join("\t", row)).Append('\n');
				}
			}
		}
	}
}
