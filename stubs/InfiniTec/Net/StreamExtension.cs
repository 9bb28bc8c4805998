// Replacement for the InfiniTec library: charset detection on a stream (InfiniTec.Net), handed on to the
// UTF.Unknown detector.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UtfUnknown;

namespace InfiniTec.Net
{
    public static class StreamExtension
    {
        /// <summary>
        /// The likely encodings of the rest of the stream, the most probable first. With
        /// singleByteEncodingsOnly, encodings of 16 or 32-bit units (UTF-16, UTF-32) are left out.
        /// </summary>
        public static IEnumerable<Encoding> DetectEncodings(this Stream stream, bool singleByteEncodingsOnly)
        {
            return CharsetDetector.DetectFromStream(stream).Details
                .OrderByDescending(d => d.Confidence)
                .Select(d => d.Encoding)
                .Where(e => e != null && (!singleByteEncodingsOnly || e.GetByteCount("a") == 1))
                .ToList();
        }
    }
}
