using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Brarebex.IO
{
	/// <summary>
	/// Extension methods for <see cref="Stream"/>.
	/// </summary>
	public static class StreamExtension
	{
		private const int BufferSize = 81920;

		/// <summary>
		/// Copies the source stream from its current position to its end into <paramref name="destination"/>.
		/// </summary>
		/// <returns>The number of bytes copied.</returns>
		public static long CopyToEx(this Stream source, Stream destination)
		{
			ValidateArguments(source, destination);

			var buffer = new byte[BufferSize];
			long total = 0;
			int read;
			while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
			{
				destination.Write(buffer, 0, read);
				total += read;
			}

			return total;
		}

		/// <summary>
		/// Copies the source stream from its current position to its end into <paramref name="destination"/>.
		/// </summary>
		/// <returns>The number of bytes copied.</returns>
		public static async Task<long> CopyToExAsync(this Stream source, Stream destination, CancellationToken cancellationToken)
		{
			ValidateArguments(source, destination);

			var buffer = new byte[BufferSize];
			long total = 0;
			int read;
			while ((read = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) > 0)
			{
				await destination.WriteAsync(buffer, 0, read, cancellationToken).ConfigureAwait(false);
				total += read;
			}

			return total;
		}

		private static void ValidateArguments(Stream source, Stream destination)
		{
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}

			if (destination == null)
			{
				throw new ArgumentNullException(nameof(destination));
			}

			if (!source.CanRead)
			{
				throw new NotSupportedException("The source stream does not support reading.");
			}

			if (!destination.CanWrite)
			{
				throw new NotSupportedException("The destination stream does not support writing.");
			}
		}
	}
}
