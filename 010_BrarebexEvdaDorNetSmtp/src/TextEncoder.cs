/*
 * Base for line encoders that choose their line-break bytes once, Windows or non-Windows, from the
 * ending type given at construction.
 */
using System.IO;
using System.Threading.Tasks;
using Brarebex.Text;

namespace Brarebex.EvdaDor.Net.Smtp
{
	internal abstract class TextEncoder : Encoder
	{
		protected TextEncoder(Stream outputStream, LineEndingType lineEndingType)
			: base(outputStream)
		{
			NewLine = lineEndingType == LineEndingType.Windows
				? Translator.WindowsNewLineBuffer
				: Translator.NonWindowsNewLineBuffer;
		}

		protected byte[] NewLine { get; set; }

		public abstract Task EncodeLineAsync(string text);
	}
}
