using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using InfiniTec.Collection.Generic;
using JetBrains.Annotations;
using Brarebex.Collections.Generic;
using Brarebex.EvdaDor.Dmarc;
using Brarebex.EvdaDor.IO;
using Brarebex.EvdaDor.Net.Smtp.Internals.Serialization;

namespace Brarebex.EvdaDor.Net.Smtp.Dmarc
{
    /// <summary>
    /// Represents classes that add or validate DKIM signatures
    /// </summary>
    public abstract class DkimModule
    {
        /// <summary>
        /// The encoder writes no byte order mark, so nothing extra enters the hash, and it throws
        /// on invalid characters instead of substituting them.
        /// </summary>
        private static readonly Encoding Utf8NoBom = new UTF8Encoding(false, true);
        private static readonly char[] _WhitespaceSet = { ' ', '\t' };

        /// <summary>
        /// The canonicalization algorithms used for header canonicalization
        /// </summary>
        protected abstract DkimCanonicalization HeaderCanonicalization { get; }

        /// <summary>
        /// Gets the headers signed by the module
        /// </summary>
        /// <returns>The names of signed headers. Can be "NAME" or "-NAME"</returns>
        protected abstract IEnumerable<string> GetSignedHeaders();

        /// <summary>
        /// Writes each signed header once in signed-header order, then the DKIM header template
        /// last with no trailing line break. A name listed twice takes the next older instance,
        /// counted from the bottom of the message; a name listed more often than it occurs
        /// contributes nothing.
        /// </summary>
        internal Task CanonicalizeHeaderAsync(SmtpHeaderCollection headers, Stream stream, IReadOnlyCollection<string> dkimHeaderTemplate)
        {
            var enumeratedHeaders = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            using (var writer = new StreamWriter(stream, Utf8NoBom, 1024, true) { NewLine = "\r\n" })
            {
                Action<IReadOnlyCollection<string>, TextWriter> canonicalize =
                    GetCanonicalizeHeaderMethod(HeaderCanonicalization);
                foreach (var headerName in GetSignedHeaders())
                {
                    if (headers.TryGetHeaders(headerName, out var headerList))
                    {
                        // Instances are read from the last one upward, skipping those already used
                        // for this name. Original lines are preferred so the hash covers the bytes
                        // as received.
                        var lines = headerList.Reverse()
                                              .Skip(enumeratedHeaders.SafeGetValue(headerName))
                                              .Select(h => h.OriginalHeaderLines ?? h.Serialize().MaterializeIfRequired())
                                              .FirstOrDefault();
                        if (lines != null)
                        {
                            canonicalize(lines, writer);
                            writer.WriteLine();
                            // Counts per name, case-insensitively, so "Subject" and "subject"
                            // share one position.
                            enumeratedHeaders[headerName] = enumeratedHeaders.SafeGetValue(headerName) + 1;
                        }
                    }
                }

                // The template is not followed by a line break, matching the rule that the
                // signature header ends the hashed data.
                canonicalize(dkimHeaderTemplate, writer);
                writer.Flush();
            }
            return Task.CompletedTask;
        }

        internal static Action<IReadOnlyCollection<string>, TextWriter> GetCanonicalizeHeaderMethod(DkimCanonicalization canonicalization)
        {
            switch (canonicalization)
            {
                case DkimCanonicalization.Relaxed:
                    return CanonicalizeHeaderRelaxed;
                case DkimCanonicalization.Simple:
                    return CanonicalizeHeaderSimple;
                default:
                    throw new InvalidEnumArgumentException(nameof(canonicalization), (int)canonicalization, typeof(DkimCanonicalization));
            }
        }

        /// <summary>
        /// Relaxed header form: lower-case name, colon, value with runs of spaces and tabs
        /// collapsed and ends trimmed, continuation lines unfolded onto one line.
        /// </summary>
        private static void CanonicalizeHeaderRelaxed(IReadOnlyCollection<string> lines, TextWriter writer)
        {
            bool firstLine = true;
            var switchToNoFoldingMode = false;
            foreach (var line in lines)
            {
                if (firstLine)
                {
                    firstLine = false;

                    // Assumes the first line has a colon; without one, Substring throws.
                    var indexOfFirstColon = line.IndexOf(":", StringComparison.Ordinal);

                    var name = line.Substring(0, indexOfFirstColon).Trim();

                    writer.Write(name.ToLowerInvariant());
                    writer.Write(":");
                    var relaxedLine = CanonicalizeLineRelaxed(line.Substring(indexOfFirstColon + 1)).TrimStart(_WhitespaceSet);
                    // When the first line has an empty value, the first continuation is joined
                    // without a leading space, so "X:" followed by " a" becomes "x:a".
                    switchToNoFoldingMode = relaxedLine == String.Empty;
                    writer.Write(relaxedLine);
                }
                else
                {
                    if (!switchToNoFoldingMode)
                    {
                        writer.Write(" ");
                    }
                    switchToNoFoldingMode = false;
                    writer.Write(CanonicalizeLineRelaxed(line).TrimStart(_WhitespaceSet));
                }
            }
        }

        /// <summary>
        /// Simple form keeps the lines unchanged and only omits the line break after the last one.
        /// </summary>
        private static void CanonicalizeHeaderSimple(IReadOnlyCollection<string> lines, TextWriter writer)
        {
            int i = 0;
            foreach (var line in lines)
            {
                if (i == lines.Count - 1)
                {
                    writer.Write(line);
                }
                else
                {
                    writer.WriteLine(line);
                }
                i++;
            }
        }

        /// <summary>
        /// Computes a hash value and returns the hash bytes
        /// </summary>
        /// <param name="action">The action to perform for computing a hash value (e.g. header or body hashing)</param>
        /// <param name="sha256">True, if you want to calculate a sha256 hash. If false, calculates a sha1 hash</param>
        /// <param name="debugDropPath">Used for debugging. If not null, the stream created for hash calculation is written to stream</param>
        /// <returns>The caclulated hash</returns>
        protected static async Task<byte[]> ComputeHashAsync([InstantHandle] Func<Stream, Task> action, bool sha256, string debugDropPath = null)
        {
            // SHA-1 is used only when the caller asks for it; the default for signing is SHA-256.
            using (HashAlgorithm signer = !sha256 ? (HashAlgorithm)SHA1.Create() : SHA256.Create())
            {
                // This stream is used only for debugging purposes: Write the canonicalized data to a file
                using (Stream debugOutputStream = debugDropPath.IsNotNullOrEmpty() ? File.OpenWrite(debugDropPath) : Stream.Null)
                {
                    // Disposing the CryptoStream finishes the hash, so Hash is only read after
                    // this block ends.
                    using (var crypto = new CryptoStream(debugOutputStream, signer, CryptoStreamMode.Write))
                    {
                        await action(crypto);
                    }
                }

                return signer.Hash;
            }
        }

        private static string CanonicalizeLineRelaxed(string line)
        {
            // Example: "a \t b  " becomes "a b".
            return Regex.Replace(line, "[ \\t]+", " ").TrimEnd(_WhitespaceSet);
        }

        /// <summary>
        /// A length limit is applied beneath the canonicalizer, so it counts canonicalized bytes.
        /// </summary>
        private Stream GetCanonicalizeBodyStream(Stream innerStream, DkimCanonicalization canonicalization, int? bodyLengthCount = null)
        {
            if (bodyLengthCount != null)
            {
                innerStream = new SizeLimitStream(innerStream, bodyLengthCount.Value);
            }

            switch (canonicalization)
            {
                case DkimCanonicalization.Relaxed:
                    return new RelaxedCanonicalizationDkimStream(innerStream);
                case DkimCanonicalization.Simple:
                    return new SimpleCanonicalizationDkimStream(innerStream);
                default:
                    throw new InvalidEnumArgumentException(nameof(canonicalization), (int)canonicalization, typeof(DkimCanonicalization));
            }
        }

        /// <summary>
        /// Serializes the content of a mail to a stream
        /// </summary>
        /// <param name="crypto">The output stream</param>
        /// <param name="mail">The mail to serialize</param>
        /// <param name="canonicalization">The expected body canonicalization</param>
        /// <param name="bodyLengthCount">If not null, the expected body length</param>
        protected async Task SerializeContentAsync(Stream crypto, MimePart mail, DkimCanonicalization canonicalization, int? bodyLengthCount)
        {
            // Disposing the canonicalizing stream flushes any pending line endings before the hash
            // is finished.
            using (Stream serializationStream = this.GetCanonicalizeBodyStream(crypto, canonicalization, bodyLengthCount))
            {
                await mail.SerializeContentAsync(serializationStream, SerializationOptions.None);
            }
        }
    }
}
