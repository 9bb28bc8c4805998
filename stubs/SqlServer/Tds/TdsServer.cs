// Stand-in for SQL Server (see README): the TDS endpoint on the loopback address.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServer.Tds
{
    /// <summary>Accepts clients on 127.0.0.1 and serves each connection on a thread of its own.</summary>
    public sealed class TdsServer
    {
        private readonly IQueryEngine _Engine;
        private readonly TcpListener _Listener;
        private int _LastSpid = 50;

        public TdsServer(IQueryEngine engine, int port)
        {
            _Engine = engine;
            _Listener = new TcpListener(IPAddress.Loopback, port);
        }

        /// <summary>Starts listening: from here on clients can connect.</summary>
        public void Start() => _Listener.Start();

        /// <summary>Accepts connections until the process ends.</summary>
        public void Run()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _Listener.AcceptTcpClient();
                }
                catch (SocketException e)
                {
                    Console.Error.WriteLine($"SqlServer: accept failed: {e.Message}");
                    Thread.Sleep(100);
                    continue;
                }
                client.NoDelay = true;
                var connection = new TdsConnection(_Engine, client, Interlocked.Increment(ref _LastSpid));
                new Thread(connection.Run) { IsBackground = true, Name = "TDS " + connection.Spid }.Start();
            }
        }
    }
}
