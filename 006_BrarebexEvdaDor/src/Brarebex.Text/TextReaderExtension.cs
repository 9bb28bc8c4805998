using System;
using System.Collections.Generic;
using System.IO;

namespace Brarebex.Text
{
	/// <summary>
	/// Extension methods for <see cref="TextReader"/>.
	/// </summary>
	public static class TextReaderExtension
	{
		/// <summary>
		/// Reads the remaining lines of the reader, one at a time, as the sequence is enumerated.
		/// The line breaks are not part of the lines.
		/// </summary>
		public static IEnumerable<string> ReadLines(this TextReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException(nameof(reader));
			}

			return ReadLinesIterator(reader);
		}

		/// <summary>
		/// Reads the remaining content of the reader; with <paramref name="dispose"/> set, the reader is disposed afterwards.
		/// </summary>
		public static string ReadAll(this TextReader reader, bool dispose)
		{
			if (reader == null)
			{
				throw new ArgumentNullException(nameof(reader));
			}

			try
			{
				return reader.ReadToEnd();
			}
			finally
			{
				if (dispose)
				{
					reader.Dispose();
				}
			}
		}

		private static IEnumerable<string> ReadLinesIterator(TextReader reader)
		{
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				yield return line;
			}
		}
	}
}
