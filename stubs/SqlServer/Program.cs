// Stand-in for SQL Server (see README): a TDS endpoint on 127.0.0.1 whose T-SQL runs on PostgreSQL.
// Usage: dotnet SqlServer.dll --port <port> --postgres "<Npgsql connection string>" --sa-password <password>
using System;
using System.Collections.Generic;
using SqlServer.Engine;
using SqlServer.Tds;

namespace SqlServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i + 1 < args.Length; i += 2)
                options[args[i]] = args[i + 1];
            if (!options.TryGetValue("--port", out var portText) || !int.TryParse(portText, out var port) ||
                !options.TryGetValue("--postgres", out var postgres) || !options.TryGetValue("--sa-password", out var saPassword))
            {
                Console.Error.WriteLine("Usage: SqlServer --port <port> --postgres \"<Npgsql connection string>\" --sa-password <password>");
                return 2;
            }
            IQueryEngine engine;
            try
            {
                engine = new PostgresQueryEngine(postgres, saPassword);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"SqlServer: the engine could not start: {e}");
                return 1;
            }
            var server = new TdsServer(engine, port);
            server.Start();
            Console.WriteLine($"SqlServer: listening on 127.0.0.1,{port}");
            server.Run();
            return 0;
        }
    }
}
