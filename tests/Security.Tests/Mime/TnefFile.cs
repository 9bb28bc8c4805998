/*
 * Builds a small TNEF byte stream holding a single named attachment. It writes the signature and
 * key, then three message-level attributes, then three attachment-level attributes. `Create`
 * passes each attribute to `WriteAttribute`, which writes it through one `BinaryWriter` in the
 * little-endian order that `BinaryWriter` uses for all integers.
 */
using System;
using System.IO;
using System.Text;

namespace Security.Tests.Mime
{
    /// <summary>
    /// Writes a minimal TNEF stream (winmail.dat) with one attachment, as Outlook sends it
    /// (MS-OXTNEF: signature, key, then attributes of level, tag, length, data and checksum).
    /// </summary>
    internal static class TnefFile
    {
        private const byte MessageLevel = 1;
        private const byte AttachmentLevel = 2;

        public static byte[] Create(string fileName, byte[] content)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(0x223E9F78);
            writer.Write((ushort)0x0001);

            WriteAttribute(writer, MessageLevel, 0x00089006, BitConverter.GetBytes(0x00010000));            // attTnefVersion
            WriteAttribute(writer, MessageLevel, 0x00069007, new byte[] { 0xE4, 0x04, 0, 0, 0, 0, 0, 0 }); // attOemCodepage 1252
            WriteAttribute(writer, MessageLevel, 0x00078008, Encoding.ASCII.GetBytes("IPM.Microsoft Mail.Note\0")); // attMessageClass

            WriteAttribute(writer, AttachmentLevel, 0x00069002, new byte[] { 1, 0, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0, 0, 0, 0 }); // attAttachRenddata
            WriteAttribute(writer, AttachmentLevel, 0x00018010, Encoding.ASCII.GetBytes(fileName + "\0"));  // attAttachTitle
            WriteAttribute(writer, AttachmentLevel, 0x0006800F, content);                                  // attAttachData
            writer.Flush();
            return stream.ToArray();
        }

        /// <summary>
        /// Each attribute is laid out as level (1 byte), tag (4), length (4), the data, then a
        /// 2-byte checksum, so 3 bytes of data take 14 bytes in all. The checksum is the byte sum,
        /// which wraps past 65535. For example, data 0xFF, 0x01 gives a checksum of 256.
        /// </summary>
        private static void WriteAttribute(BinaryWriter writer, byte level, int tag, byte[] data)
        {
            ushort checksum = 0;
            foreach (byte b in data)
            {
                checksum += b;
            }

            writer.Write(level);
            writer.Write(tag);
            writer.Write(data.Length);
            writer.Write(data);
            writer.Write(checksum);
        }
    }
}
