/*
 * Gives tests a throwaway Redis server. The constructor picks a free loopback port, starts
 * redis-server on it with no snapshots and no append-only file, and retries the connection until
 * the server answers. GetConnection hands out databases of the single multiplexer. Dispose closes
 * that multiplexer, kills the process and deletes the working directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Brarebex.EvdaDor.Data;
using StackExchange.Redis;
using Xunit;

namespace Security.Tests.LevelOfTrust
{
    /// <summary>
    /// Starts Debian's redis-server on 127.0.0.1 on a free port, without persistence, in a temporary directory,
    /// and stops it by its process id.
    /// </summary>
    public sealed class RedisFixture : IDisposable, IRedisService
    {
        private readonly Process _Process;
        private readonly string _Directory;
        private readonly ConnectionMultiplexer _Connection;

        public RedisFixture()
        {
            // Port 0 lets the OS pick a free port. The listener is stopped at once so that
            // redis-server can bind the same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            _Directory = Path.Combine(Path.GetTempPath(), "redis-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_Directory);
            _Process = Process.Start(new ProcessStartInfo("redis-server",
                $"--bind 127.0.0.1 --port {port} --save \"\" --appendonly no --dir {_Directory}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // Standard output is redirected, so it is read asynchronously and thrown away; a pipe
            // that is never read can fill up and block the child process.
            _Process.OutputDataReceived += (s, e) => { };
            _Process.BeginOutputReadLine();

            // Each try waits up to one second and, because abortConnect is true, throws instead of
            // returning an unconnected multiplexer. The filter catches the failures of attempts 0
            // to 49 and pauses 100 ms after each, so a 51st failure escapes the constructor.
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    _Connection = ConnectionMultiplexer.Connect($"127.0.0.1:{port},abortConnect=true,connectTimeout=1000");
                    break;
                }
                catch (RedisConnectionException) when (attempt < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public IDatabase GetConnection() => _Connection.GetDatabase();

        public void Dispose()
        {
            _Connection?.Dispose();
            // The process is looked up again by its id and killed, with up to five seconds for it
            // to exit before its directory is removed.
            using (var process = Process.GetProcessById(_Process.Id))
            {
                process.Kill();
                process.WaitForExit(5000);
            }
            _Process.Dispose();
            Directory.Delete(_Directory, true);
        }
    }
}
