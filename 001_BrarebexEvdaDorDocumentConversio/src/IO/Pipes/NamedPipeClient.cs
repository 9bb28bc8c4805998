using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace Brarebex.EvdaDor.IO.Pipes
{
    /// <summary>
    /// Connects to a <see cref="NamedPipeServer"/> by its pipe name, sends one block of binary data
    /// and reads the reply. Each block goes over the pipe as its length (8 bytes) and its bytes.
    /// </summary>
    public sealed class NamedPipeClient : IDisposable
    {
        /// <summary>
        /// How long a connect waits for the server to open the pipe (the server is usually a
        /// process that is still starting).
        /// </summary>
        private const int ConnectTimeoutMilliseconds = 60000;

        private const int BufferSize = 81920;

        private readonly NamedPipeClientStream _Pipe;

        public NamedPipeClient(string pipeName)
        {
            if (pipeName == null)
                throw new ArgumentNullException(nameof(pipeName));

            _Pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        }

        /// <summary>
        /// Connects if not connected yet and sends <paramref name="length"/> bytes of
        /// <paramref name="input"/> from its current position.
        /// </summary>
        public async Task WriteBinaryDataAsync(Stream input, long length, CancellationToken cancellationToken)
        {
            if (input == null)
                throw new ArgumentNullException(nameof(input));

            if (!_Pipe.IsConnected)
                await _Pipe.ConnectAsync(ConnectTimeoutMilliseconds, cancellationToken).ConfigureAwait(false);

            await WriteBlockAsync(_Pipe, input, length, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the reply block into <paramref name="output"/>.
        /// </summary>
        public Task ReadBinaryDataAsync(Stream output, CancellationToken cancellationToken)
        {
            if (output == null)
                throw new ArgumentNullException(nameof(output));

            return ReadBlockAsync(_Pipe, output, cancellationToken);
        }

        public void Dispose()
        {
            _Pipe.Dispose();
        }

        internal static async Task WriteBlockAsync(Stream pipe, Stream input, long length, CancellationToken cancellationToken)
        {
            byte[] header = BitConverter.GetBytes(length);
            await pipe.WriteAsync(header, 0, header.Length, cancellationToken).ConfigureAwait(false);

            byte[] buffer = new byte[BufferSize];
            long remaining = length;
            while (remaining > 0)
            {
                int read = await input.ReadAsync(buffer, 0, (int)Math.Min(buffer.Length, remaining), cancellationToken).ConfigureAwait(false);
                if (read == 0)
                    throw new EndOfStreamException($"The data ended {remaining} bytes before its given length.");

                await pipe.WriteAsync(buffer, 0, read, cancellationToken).ConfigureAwait(false);
                remaining -= read;
            }

            await pipe.FlushAsync(cancellationToken).ConfigureAwait(false);
        }

        internal static async Task ReadBlockAsync(Stream pipe, Stream output, CancellationToken cancellationToken)
        {
            byte[] header = new byte[8];
            await ReadExactlyAsync(pipe, header, header.Length, cancellationToken).ConfigureAwait(false);
            long remaining = BitConverter.ToInt64(header, 0);

            byte[] buffer = new byte[BufferSize];
            while (remaining > 0)
            {
                int count = (int)Math.Min(buffer.Length, remaining);
                await ReadExactlyAsync(pipe, buffer, count, cancellationToken).ConfigureAwait(false);
                await output.WriteAsync(buffer, 0, count, cancellationToken).ConfigureAwait(false);
                remaining -= count;
            }
        }

        private static async Task ReadExactlyAsync(Stream pipe, byte[] buffer, int count, CancellationToken cancellationToken)
        {
            int offset = 0;
            while (offset < count)
            {
                int read = await pipe.ReadAsync(buffer, offset, count - offset, cancellationToken).ConfigureAwait(false);
                if (read == 0)
                    throw new EndOfStreamException("The pipe was closed before the whole block was read.");

                offset += read;
            }
        }
    }
}
