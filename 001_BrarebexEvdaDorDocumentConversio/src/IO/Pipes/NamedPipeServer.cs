using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace Brarebex.EvdaDor.IO.Pipes
{
    /// <summary>
    /// Serves requests of <see cref="NamedPipeClient"/>s on a named pipe, one connection at a time:
    /// each connection sends one request block and gets one reply block.
    /// </summary>
    public sealed class NamedPipeServer : IDisposable
    {
        private readonly string _PipeName;
        private NamedPipeServerStream _Pipe;

        public NamedPipeServer(string pipeName)
        {
            _PipeName = pipeName ?? throw new ArgumentNullException(nameof(pipeName));
        }

        /// <summary>
        /// Waits for a client, reads its request and hands it to <paramref name="handler"/> with the
        /// number of the request (from 0), the request data, a stream for the reply and the token;
        /// the reply is sent when the handler has finished. The handler returns whether to wait for
        /// the next client; on false the method returns.
        /// </summary>
        public async Task RunAsync(Func<int, Stream, Stream, CancellationToken, Task<bool>> handler, CancellationToken cancellationToken)
        {
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));

            for (int iteration = 0; ; iteration++)
            {
                using (_Pipe = new NamedPipeServerStream(_PipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                using (var request = new MemoryStream())
                using (var response = new MemoryStream())
                {
                    await _Pipe.WaitForConnectionAsync(cancellationToken).ConfigureAwait(false);

                    await NamedPipeClient.ReadBlockAsync(_Pipe, request, cancellationToken).ConfigureAwait(false);
                    request.Seek(0, SeekOrigin.Begin);

                    bool next = await handler(iteration, request, response, cancellationToken).ConfigureAwait(false);

                    response.Seek(0, SeekOrigin.Begin);
                    await NamedPipeClient.WriteBlockAsync(_Pipe, response, response.Length, cancellationToken).ConfigureAwait(false);

                    if (!next)
                        return;
                }
            }
        }

        public void Dispose()
        {
            _Pipe?.Dispose();
        }
    }
}
