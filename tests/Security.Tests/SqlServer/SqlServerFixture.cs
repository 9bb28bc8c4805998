using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Security.Tests.SqlServer
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/SqlServer/sqlserver.sh) in a folder of the test run and
    /// stops it, with its PostgreSQL, when the tests of the collection are done.
    /// </summary>
    public sealed class SqlServerFixture : IDisposable
    {
        private static readonly string Script = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "SqlServer", "sqlserver.sh"));

        private readonly string _Folder = Path.Combine(Path.GetTempPath(), "security-tests-sqlserver-" + Guid.NewGuid().ToString("N"));

        public SqlServerFixture()
        {
            ConnectionString = Run("start").Trim();
        }

        /// <summary>The connection string of the stand-in's sa login, without a database.</summary>
        public string ConnectionString { get; }

        public void Dispose()
        {
            Run("stop");
        }

        private string Run(string command)
        {
            var start = new ProcessStartInfo("bash", $"\"{Script}\" {command} \"{_Folder}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException($"sqlserver.sh {command} failed: {error}");
                }

                return output;
            }
        }
    }

    [CollectionDefinition(Name)]
    public sealed class SqlServerCollection : ICollectionFixture<SqlServerFixture>
    {
        public const string Name = "SQL Server stand-in";
    }
}
