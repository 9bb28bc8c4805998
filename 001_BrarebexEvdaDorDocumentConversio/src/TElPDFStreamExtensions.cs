/*
 * Provides a readable stream of a PDF stream object's decompressed bytes; the caller disposes it.
 * It uses the library's DecompressedStream, and if that throws it inflates the raw bytes itself
 * after skipping the two-byte zlib header, which DeflateStream cannot read.
 */
using System;
using System.IO;
using System.Linq;
using SecureBlackbox.PDF;

namespace Brarebex.EvdaDor.DocumentConversion
{
    public static class TElPDFStreamExtensions
    {
        public static Stream GetDecompressedStream(this SBPDFCore.TElPDFStream pdfStream)
        {
            try
            {
                return new MemoryStream(pdfStream.DecompressedStream);
            }
            catch (Exception)
            {
                return new System.IO.Compression.DeflateStream(new MemoryStream(pdfStream.Stream.Skip(2).ToArray()), System.IO.Compression.CompressionMode.Decompress);
            }
        }
    }
}
