using System;
using System.IO;

using JetBrains.Annotations;

namespace Brarebex.EvdaDor.Infrastructure.IO
{
	/// <summary>
	/// Makes streams that cannot seek, like decompression or archive entry streams, seekable.
	/// </summary>
	public static class SeekableStream
	{
		/// <summary>
		/// Returns <paramref name="stream"/> itself when it can seek. Otherwise its remaining content is
		/// copied into a new stream positioned at its start, and <paramref name="stream"/> is disposed.
		/// </summary>
		/// <param name="stream">The stream to read.</param>
		/// <returns>A seekable stream the caller disposes.</returns>
		[NotNull]
		public static Stream Create([NotNull] Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException(nameof(stream));
			}

			if (stream.CanSeek)
			{
				return stream;
			}

			var copy = new ClonableHybridMemoryStream();
			try
			{
				using (stream)
				{
					stream.CopyTo(copy);
				}

				copy.Position = 0;
				return copy;
			}
			catch
			{
				copy.Dispose();
				throw;
			}
		}
	}
}
