using System;
using System.IO;
using System.Text;
using Brarebex.Text;

namespace Brarebex.EvdaDor.Net.Smtp
{
	/// <summary>
	/// Reads the content of a stream line by line.
	/// </summary>
	public interface ILineReader : IDisposable
	{
		/// <summary>
		/// Gets or sets the size of the cache.
		/// </summary>
		int CacheSize { get; set; }

		/// <summary>
		/// Gets or sets the position within the underlying stream.
		/// </summary>
		long StreamPosition { get; set; }

		/// <summary>
		/// Gets the underlying stream.
		/// </summary>
		Stream Stream { get; }

		/// <summary>
		/// Gets whether the last line that was read ends with a line break.
		/// </summary>
		bool LastLineReadEndsWithLineBreak { get; }

		/// <summary>
		/// Gets whether non-ascii characters occurred.
		/// </summary>
		bool NonAsciiCharactersoccurred { get; }

		/// <summary>
		/// Gets the type of the line endings.
		/// </summary>
		LineEndingType LineEndingType { get; }

		/// <summary>
		/// Gets whether the current line ends with a line break.
		/// </summary>
		bool CurrentLineEndsWithLineBreak { get; }

		/// <summary>
		/// Reads the next line.
		/// </summary>
		/// <returns>The line that was read.</returns>
		string ReadLine();

		/// <summary>
		/// Determines whether more data is available.
		/// </summary>
		/// <returns><c>true</c> if more data is available.</returns>
		bool HasMoreData();

		/// <summary>
		/// Resets the start offset.
		/// </summary>
		void ResetStartOffset();

		/// <summary>
		/// Sets the encoding used to read lines.
		/// </summary>
		/// <param name="encoding">The encoding.</param>
		void SetEncoding(Encoding encoding);

		/// <summary>
		/// Reverts the encoding.
		/// </summary>
		void RevertEncoding();

		/// <summary>
		/// Resets the flag that tracks non-ascii characters.
		/// </summary>
		void ResetNonAsciiDetectionFlag();

		/// <summary>
		/// Records the current position.
		/// </summary>
		void RecordPosition();

		/// <summary>
		/// Seeks to the recorded position.
		/// </summary>
		void SeekToSavedPosition();

		/// <summary>
		/// Reads the content as bytes.
		/// </summary>
		/// <param name="buffer">The buffer to fill.</param>
		/// <param name="count">The number of bytes to read.</param>
		/// <returns>The number of bytes read.</returns>
		int ReadContentAsBytes(byte[] buffer, int count);
	}
}
