// Stand-in for EVO's Office converters: reading parts of Office Open XML packages (zip files of XML parts).
using System.IO;
using System.IO.Compression;
using System.Xml;

namespace EvoPdf
{
	internal static class OfficePackage
	{
		/// <summary>
		/// Opens the package; a stream that is not a zip file throws InvalidDataException.
		/// </summary>
		internal static ZipArchive Open(Stream stream)
		{
			if (!stream.CanSeek)
			{
				var copy = new MemoryStream();
				stream.CopyTo(copy);
				copy.Seek(0, SeekOrigin.Begin);
				stream = copy;
			}

			return new ZipArchive(stream, ZipArchiveMode.Read, true);
		}

		/// <summary>
		/// A reader over the named part, or null when the package has no such part and required is false.
		/// </summary>
		internal static XmlReader OpenXml(ZipArchive package, string partName, bool required = true)
		{
			ZipArchiveEntry entry = package.GetEntry(partName);
			if (entry == null)
			{
				if (required)
					throw new InvalidDataException($"The document has no part {partName}.");
				return null;
			}

			var content = new MemoryStream();
			using (Stream stream = entry.Open())
				stream.CopyTo(content);
			content.Seek(0, SeekOrigin.Begin);

			return XmlReader.Create(content, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
		}
	}
}
