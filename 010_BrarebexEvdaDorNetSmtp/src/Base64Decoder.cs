/*
 * Decodes Base64 text that arrives line by line and writes the decoded bytes to an output stream.
 * It can also feed those bytes to a hash algorithm, and re-encode them from a source text encoding
 * into a target one. Decode holds each line back until the next call, so when Close passes null
 * the held line is known to be the last. That line is then decoded with the finishing flag, which
 * adds missing '=' padding and finalizes the hash. Each held line is filtered to Base64
 * characters, split after a run of '=' padding, and passed through DecodeDeferred into
 * DecodeInternal; DecodeDeferred retries a failed decode with a trimmed prefix. DecodeInternal
 * decodes only whole groups of four characters and keeps the rest in _ExcessChars for the next
 * call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using InfiniTec.Collection.Generic;

namespace Brarebex.EvdaDor.Net.Smtp
{
    internal sealed class Base64Decoder : Decoder
    {
        /// <summary>
        /// Holds the IsBase64Char results for character codes 0 through 254, so the retry paths in
        /// DecodeDeferred can test a character by table lookup.
        /// </summary>
        private static readonly bool[] Base64CacheTable = Enumerable.Range(0,255).Select(i => IsBase64Char((byte) i)).ToArray();

        private readonly HashAlgorithm       _HashAlgorithm;
        private readonly Encoding            _TargetEncoding;
        /// <summary>
        /// Stateful text decoder for the source encoding; it is replaced with the fallback
        /// encoding's decoder if input assumed to be ASCII turns out to hold bytes above 127.
        /// </summary>
        private          System.Text.Decoder _Decoder;

        /// <summary>
        /// Characters from the last DecodeInternal call that did not fill a group of four; they are
        /// placed in front of the next call's characters.
        /// </summary>
        private char[] _ExcessChars = new char[0];
        /// <summary>
        /// The line received by the previous Decode call, which is decoded only on the following
        /// call so the final line can be told apart.
        /// </summary>
        private string _LastLine;
        /// <summary>
        /// Set once a '=' is found in a group being decoded; from then on decoding counts as
        /// finished and any later input is treated as extra content.
        /// </summary>
        private bool   _FoundPaddingCharacters;

        /// <summary>
        /// Counts dropped characters that are neither whitespace nor control characters; Decode
        /// compares it to the threshold after each chunk, across all lines.
        /// </summary>
        private int _InvalidBase64Characters = 0;

        /// <summary>
        /// The hash algorithm becomes owned by this decoder and is disposed with it. Without a
        /// target encoding, the decoded bytes are written unchanged.
        /// </summary>
        public Base64Decoder(Stream outputStream, Predicate<string> lineFilter, Encoding encoding, HashAlgorithm hashAlgorithm, Encoding targetEncoding = null)
            : base(outputStream, lineFilter, null)
        {
            _HashAlgorithm = hashAlgorithm;
            _TargetEncoding = targetEncoding;

            // A null source encoding makes the text decoder use ASCII, but DetectedSourceEncoding
            // stays null, so the ASCII-to-fallback switch in DecodeInternal then never applies.
            _Decoder = (encoding ?? Encoding.ASCII).GetDecoder();
            DetectedSourceEncoding = encoding;
        }

        /// <summary>
        /// Accepts the ASCII codes of 'A'-'Z', 'a'-'z', '/' and '0'-'9', '=' and '+': the Base64
        /// alphabet plus its padding character.
        /// </summary>
        private static bool IsBase64Char(byte b)
        {
            if (b > 64 && b < 91)
            {
                return true;
            }

            if (b > 96 && b < 123)
            {
                return true;
            }

            if (b > 46 && b < 58)
            {
                return true;
            }

            if (b == 61)
            {
                return true;
            }

            if (b == 43)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Called once per line, with null marking the end of input; the text passed in is only
        /// stored, and the line stored by the previous call is the one decoded here.
        /// </summary>
        public override void Decode(string input)
        {
            // An empty line is dropped without replacing the stored line, so it does not hide
            // which line is the last.
            if (input == string.Empty)
            {
                return;
            }

            bool lastLineIsLastOne = input == null;

            var chunks = new List<char[]>();
            // On the first call nothing is stored yet, so no chunk is built and the loop below
            // does nothing.
            if (_LastLine != null)
            {
                var base64Chars = new char[_LastLine.Length];
                // Whitespace, line breaks and other non-Base64 characters are removed here.
                var base64CharCount = CopyBase64Characters(_LastLine.ToCharArray(), 0, _LastLine.Length, base64Chars, 0);

                var endOfPaddingIndex = GetEndOfPaddingIndex(base64Chars, 0, base64CharCount);

                // Padding that ends before the last character means data follows it on the same
                // line. For example, "QQ==QUJD" gives end index 3 and splits into "QQ==" and
                // "QUJD", so the padded group is decoded alone and the rest is met as content
                // after the end.
                if (endOfPaddingIndex != -1 && endOfPaddingIndex < base64CharCount - 1)
                {
                    var firstRemaining = new char[endOfPaddingIndex + 1];
                    Array.Copy(base64Chars, 0, firstRemaining, 0, firstRemaining.Length);

                    var secondRemaining = new char[base64CharCount - firstRemaining.Length];
                    Array.Copy(base64Chars, endOfPaddingIndex + 1, secondRemaining, 0, secondRemaining.Length);

                    chunks.Add(firstRemaining);
                    chunks.Add(secondRemaining);
                }
                else
                {
                    Array.Resize(ref base64Chars, base64CharCount);
                    chunks.Add(base64Chars);
                }
            }



            for (int i = 0; i < chunks.Count; i++)
            {
                // Once padding has been seen, this chunk, any later ones and the current input
                // line are treated as extra characters and decoding stops.
                if (_FoundPaddingCharacters)
                {
                    string exceeding = chunks.Skip(i).Select(x => new string(x)).Join("") + (!lastLineIsLastOne ? "\n" + input : string.Empty);

                    switch (Base64DecoderOptions.InvalidBase64LengthHandling)
                    {
                        case InvalidBase64LengthHandling.IgnoreExtraCharacters:
                            break;
                        case InvalidBase64LengthHandling.ThrowException:
                            // Throws only when the extra text is not blank after trimming and is
                            // not made up only of '=' characters.
                            if (exceeding.Trim().Any() && !exceeding.All(x => x == '='))
                                throw new DecodingException("The Base64 encoded content contained the following extra characters:\n" + exceeding);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(Base64DecoderOptions.InvalidBase64LengthHandling));
                    }

                    // Returning here also skips storing the current input, so the held line stays
                    // the same.
                    return;
                }

                // Only the last chunk of the final line finishes decoding, which pads and flushes
                // the remainder and finalizes the hash.
                var isDecodingFinished = lastLineIsLastOne && i == chunks.Count - 1;

                DecodeDeferred(chunks[i], lastLineIsLastOne && isDecodingFinished);

                // After the final chunk, any character other than '=' left in _ExcessChars could
                // not form a group, and is reported when the option asks for exceptions.
                if (Base64DecoderOptions.InvalidBase64LengthHandling == InvalidBase64LengthHandling.ThrowException && isDecodingFinished && lastLineIsLastOne && _ExcessChars.Any(x => x != '='))
                {
                    throw new DecodingException("The Base64 encoded content contained the following extra characters:\n" + new string(_ExcessChars));
                }

                if (_InvalidBase64Characters > Base64DecoderOptions.InvalidBase64CharacterThreshold)
                {
                    throw new DecodingException($"The Base64 encoded content contained more than {Base64DecoderOptions.InvalidBase64CharacterThreshold} invalid characters.");
                }

            }
            _LastLine = input;
        }

        /// <summary>
        /// Decodes one chunk; if DecodeInternal throws, it retries with only the leading run of
        /// Base64 characters.
        /// </summary>
        private void DecodeDeferred(char[] input, bool isDecodingFinished)
        {
            if (isDecodingFinished)
            {
                try
                {
                    DecodeInternal(true, input);
                }
                catch
                {
                    // Occasionally there are problems with excess characters being to much. An example is when 
                    // the decoding is finished after the last line and some characters are wrong and to much.
                    // Then it might happen, that we have 
                    // 1. Some line start we have stored from one chunk to the next, that are wrong
                    // 2. Some bad characters in line that would normally be fine and
                    // 3. At least 4 lines with wrong base64 characters at the end of the content
                    // For such problems a circular decoding will complete and then fix some parts, while destroying other parts
                    // that can hoepfully be corrected in the next swirl.
                    // The distinction between ExcessChars and remaing parts of the line is really important, because new input 
                    // might be added for ExcessChars from prefix or the new input and will be different for each run.
                    // While remaining line-parts will always be appended at the end. So chars from ExcessChars have to be removed
                    // and the remaining part can safely be added at the end of the new content. 
                    // Finishing the decoding forces DecodeInternal to ignore all remaing Excess Chars so we have to re-add them by decoding them in the next run.
                    // Be it in the next line or after the code has left the current loop
                    if (_ExcessChars.Length == 0)
                    {
                        // With nothing held over there is nothing to trim, so the error is passed
                        // on for a non-null chunk.
                        if (input != null)
                            throw;

                        return;
                    }
                    int index = _ExcessChars[0];

                    // If the held-over characters start with a non-Base64 character, a decode with
                    // no new characters runs first, and DecodeInternal recomputes _ExcessChars
                    // from what it held.
                    if (index > byte.MaxValue || Base64CacheTable[index] == false)
                    {
                        DecodeInternal(false, new char[0]);
                    }

                    // Counts the leading run of held-over characters, stopping at a non-Base64
                    // character or at the second of two '=' in a row, and then drops that pair.
                    // For example, "ab==" stops at index 3, steps back to 2 and keeps "ab".
                    int encodeChars = 1;
                    for (; encodeChars < _ExcessChars.Length; encodeChars++)
                    {
                        index = _ExcessChars[encodeChars];
                        if (index > byte.MaxValue || Base64CacheTable[index] == false || (index == '=' &&
                                                                                          _ExcessChars[encodeChars - 1] == '='))
                        {
                            break;
                        }
                    }

                    if (index == '=' && _ExcessChars[encodeChars - 1] == '=')
                        encodeChars--;

                    // Cutting _ExcessChars to that prefix and retrying the final decode lets the
                    // valid part be padded and written.
                    Array.Resize(ref _ExcessChars, encodeChars);

                    DecodeInternal(true, input);
                }
            }
            else
            {
                // The chunk was already filtered, so this mostly trims it; an empty result means
                // there is nothing to decode.
                input = RemoveLineBreaks(new string(input).Trim()).ToCharArray();

                if (input.IsNullOrEmpty())
                    return;

                try
                {
                    DecodeInternal(false, input);
                }
                catch
                {
                    // Same recovery as the finishing path, but applied to the chunk itself: only
                    // its leading run of valid characters is decoded, and the rest of the chunk is
                    // dropped.
                    int index = input[0];

                    if (index > byte.MaxValue || Base64CacheTable[index] == false)
                    {
                        DecodeInternal(false, new char[0]);
                    }

                    int encodeChars = 1;
                    for (; encodeChars < input.Length; encodeChars++)
                    {
                        index = input[encodeChars];
                        if (index > byte.MaxValue || Base64CacheTable[index] == false || (index == '=' && input[encodeChars - 1] == '='))
                        {
                            break;
                        }
                    }

                    if (index == '=' && input[encodeChars - 1] == '=')
                        encodeChars--;

                    char[] encodedBlock = new char[encodeChars];
                    Array.Copy(input, 0, encodedBlock, 0, encodeChars);

                    DecodeInternal(false, encodedBlock);
                }
            }
        }

        /// <summary>
        /// Removes "!\r\n" sequences, then every CR and LF, then one '!' at the very end of the
        /// text.
        /// </summary>
        private static string RemoveLineBreaks(string input)
        {
            if (input.IsNullOrEmpty())
            {
                return input;
            }

            return Regex.Replace(input.Replace("!\r\n", string.Empty).Replace("\r\n", string.Empty).Replace("\n", string.Empty).Replace("\r", string.Empty), "!$", string.Empty);
        }

        /// <summary>
        /// Returns three kinds of result: the index of the last '=' in the first run of '=' when
        /// another character follows it, offset + length when the run reaches the end, and -1 when
        /// there is no '='. For "QQ==" that is 4, and for "QQ==Q" it is 3.
        /// </summary>
        private static int GetEndOfPaddingIndex(char[] source, int offset, int length)
        {
            bool foundPaddingChar = false;

            for (int i = offset; i < offset + length; i++)
            {
                if (source[i] == '=')
                {
                    foundPaddingChar = true;
                    continue;
                }

                if (foundPaddingChar)
                {
                    return i - 1;
                }
            }

            if (!foundPaddingChar)
                return -1;

            return offset + length;
        }

        /// <summary>
        /// Scans backward from the end of the range; a zero or negative length gives false.
        /// </summary>
        private static bool ContainsPadding(char[] source, int offset, int length)
        {
            for (int i = offset + length - 1; i >= offset; i--)
            {
                if (source[i] == '=')
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Decodes whole groups of four from the held-over characters followed by charsToDecode,
        /// writes the bytes, and keeps the rest in _ExcessChars. When finishing, a remainder of two
        /// or three characters is padded with '=' and decoded instead.
        /// </summary>
        private void DecodeInternal(bool isDecodingFinished, char[] charsToDecode)
        {
            // Forbidden characters are excluded, so validCharCount is equal to the number of 
            // characters from charsToDecode that were really used for the conversion
            int validCharCount = charsToDecode.Length;

            // Take numOfChars and add to the remainder of the prevoius
            int inputBuffLength = _ExcessChars.Length + validCharCount;

            // set paddingChars to number of excessive chars in the end of inputBuff 
            // which won't take a part in convertion and copy them to unconvertedBuff
            int paddingChars = inputBuffLength % 4;

            // Only the part decoded on this call is searched; a '=' in the carried remainder is
            // found on a later call. Once found, the flag stays set and forces the finishing
            // behaviour.
            bool foundPadding = ContainsPadding(charsToDecode, 0, validCharCount - paddingChars);

            _FoundPaddingCharacters |= foundPadding;
            isDecodingFinished |= _FoundPaddingCharacters;
            
            if (foundPadding)
            {
                /*
                 * Whole groups of four '=' characters directly before the remainder are counted as padding characters as well.
                 */

                for (int i = validCharCount - paddingChars - 4; i >= 0; i-= 4)
                {
                    // Example: "QQ======" with nothing held over has remainder 0. The group at 4
                    // is all '=', so 4 characters are carried; the group at 0 is not, so the loop
                    // stops and only "QQ==" is decoded now.
                    if (charsToDecode[i] == '=' && charsToDecode[i + 1] == '=' && charsToDecode[i + 2] == '=' && charsToDecode[i + 3] == '=')
                    {
                        paddingChars += 4;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            // check if the trailing characters are all '='
            bool padLast = true;
            // padLast tells whether the carried remainder consists only of '='; it stays true for
            // an empty range.
            for (var index = Math.Max(0, validCharCount - paddingChars); index < charsToDecode.Length; index++)
            {
                if (charsToDecode[index] != '=')
                {
                    padLast = false;
                    break;
                }
            }

            char[] boundaryChars = null;
            char[] decodeBuffer;
            int charsToCopy;

            // Taken when the caller finishes with no padding seen and two or three characters
            // would remain: the remainder is kept in the buffer and padded. This does not happen
            // when the remainder is only '=' after other characters; a one-character remainder
            // falls to the branches below.
            if (isDecodingFinished && paddingChars > 1 && !_FoundPaddingCharacters && !(padLast && validCharCount != paddingChars))
            {
                // Every character is '=' and nothing precedes them, so nothing is decoded.
                if (padLast && validCharCount == paddingChars)
                {
                    charsToCopy = 0;
                    decodeBuffer = Array.Empty<char>();
                    validCharCount = 0;
                }
                else
                {
                    // The buffer gets room for 4 minus the remainder, which the padding step below
                    // fills with '='; "QUI" gets one and decodes as "QUI=".
                    paddingChars = 4 - paddingChars;

                    charsToCopy = validCharCount;
                    decodeBuffer = new char[inputBuffLength + paddingChars];
                    validCharCount = decodeBuffer.Length;
                }
            }
            else if (inputBuffLength < 4)
            {
                // Fewer than four characters in total: all of them, held-over ones included, are
                // carried in boundaryChars, and the buffer stays under four so nothing is decoded.
                inputBuffLength -= paddingChars;

                decodeBuffer = new char[paddingChars];
                boundaryChars = new char[paddingChars];

                charsToCopy = validCharCount;

                Array.Copy(_ExcessChars, 0, boundaryChars, 0, _ExcessChars.Length);
                Array.Copy(charsToDecode, 0, boundaryChars, _ExcessChars.Length, validCharCount);
            }
            else
            {
                // Example: held-over "Q" plus "UJDRA" gives 6 characters and remainder 2, so
                // "QUJD" is decoded and "RA" is carried.
                inputBuffLength -= paddingChars;

                decodeBuffer = new char[inputBuffLength];
                boundaryChars = new char[paddingChars];

                charsToCopy = validCharCount - paddingChars;

                Array.Copy(charsToDecode, validCharCount - paddingChars, boundaryChars, 0, paddingChars);
            }

            int inputOffset = 0;
            if (_ExcessChars.Length != 0)
            {
                Array.Copy(_ExcessChars, 0, decodeBuffer, 0, _ExcessChars.Length);
                inputOffset = _ExcessChars.Length;
            }

            int lastGetPos = inputOffset;
            if (validCharCount != 0)
            {
                Array.Copy(charsToDecode, 0, decodeBuffer, lastGetPos, charsToCopy);
                lastGetPos += charsToCopy;
            }

            // Recomputes how many '=' the last partial group needs; on finish only 1 or 2 are
            // added, since a group with a single character cannot be completed.
            int mod = lastGetPos % 4;
            paddingChars = mod == 0 ? 0 : 4 - mod;

            if (isDecodingFinished)
            {
                if (paddingChars == 1 || paddingChars == 2)
                {
                    decodeBuffer[lastGetPos] = '=';
                    lastGetPos++;
                    if (paddingChars == 2)
                    {
                        decodeBuffer[lastGetPos] = '=';
                        lastGetPos++;
                    }
                }
            }

            // A null boundary, from the finishing branch, clears the held-over characters.
            _ExcessChars = boundaryChars ?? new char[0];

            if (decodeBuffer.Length >= 4)
            {
                byte[] data;
                try
                {
                    data = Convert.FromBase64CharArray(decodeBuffer, 0, lastGetPos);
                }
                catch (FormatException)
                {
                    throw new DecodingException("The Base64 encoded content was invalid.");
                }

                // The hash covers the decoded bytes before any re-encoding and is finalized only
                // on the finishing call, which also sets Sha256Hash.
                if (_HashAlgorithm != null)
                {
                    if (isDecodingFinished)
                    {
                        _HashAlgorithm.TransformFinalBlock(data, 0, data.Length);
                        Sha256Hash = _HashAlgorithm.Hash;
                    }
                    else
                    {
                        _HashAlgorithm.TransformBlock(data, 0, data.Length, null, 0);
                    }
                }
                if (_TargetEncoding != null && _Decoder != null)
                {
                    // Input assumed to be ASCII switches to FallbackSourceEncoding as soon as a
                    // decoded block holds a byte above 127.
                    if (Encoding.ASCII.Equals(DetectedSourceEncoding))
                    {
                        if (data.Any(b => b > 127))
                        {
                            DetectedSourceEncoding = FallbackSourceEncoding;
                            _Decoder = DetectedSourceEncoding.GetDecoder();
                        }
                    }
                    // _Decoder keeps state between calls, so a multi-byte character split across
                    // two blocks is still decoded whole.
                    var chars = new char[_Decoder.GetCharCount(data, 0, data.Length)];
                    _Decoder.GetChars(data, 0, data.Length, chars, 0);
                    data = _TargetEncoding.GetBytes(chars);
                }
                OutputStream.Write(data, 0, data.Length);
            }
            else
            {
                // With nothing to decode on the finishing call, the hash is still finalized over
                // no further data so Sha256Hash is set.
                if (isDecodingFinished)
                {
                    if (_HashAlgorithm != null)
                    {
                        _HashAlgorithm.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
                        Sha256Hash = _HashAlgorithm.Hash;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the characters that pass IsBase64Char, each tested after a cast to byte, into
        /// target and returns how many were copied.
        /// </summary>
        private int CopyBase64Characters(char[] source, int sourceOffset, int length, char[] target, int targetOffset)
        {
            int copiedCount = 0;

            for (int i = 0; i < length; i++)
            {
                var currentChar = source[sourceOffset + i];

                if (!IsBase64Char((byte)currentChar))
                {
                    if (!char.IsControl(currentChar) && !char.IsWhiteSpace(currentChar))
                        _InvalidBase64Characters++;

                    continue;
                }

                target[targetOffset] = currentChar;
                targetOffset++;
                copiedCount++;
            }

            return copiedCount;
        }

        /// <summary>
        /// Disposes the hash algorithm passed to the constructor, which this decoder owns.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                _HashAlgorithm?.Dispose();
            }
        }

        /// <summary>
        /// Decode(null) decodes the held line as the final one, padding the remainder and
        /// finalizing the hash, before the base class closes.
        /// </summary>
        public override void Close()
        {
            Decode(null);
            base.Close();
        }
    }
}
