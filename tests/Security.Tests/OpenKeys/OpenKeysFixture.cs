using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Security.Tests.Cryptography;

namespace Security.Tests.OpenKeys
{
    /// <summary>
    /// Starts the OpenKeys stand-in (stubs/OpenKeys) on 127.0.0.1, holding the certificate of
    /// <see cref="Recipient"/> from the start, and stops it when the tests of the class are done.
    /// </summary>
    public sealed class OpenKeysFixture : IDisposable
    {
        /// <summary>
        /// Five levels up from the test assembly's directory, then stubs/OpenKeys.
        /// </summary>
        private static readonly string Project = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "OpenKeys"));

        /// <summary>
        /// A new GUID per fixture keeps concurrent or leftover runs from sharing a certificate
        /// folder.
        /// </summary>
        private readonly string _Folder = Path.Combine(Path.GetTempPath(), "security-tests-openkeys-" + Guid.NewGuid().ToString("N"));
        private readonly Process _Process;

        public const string Recipient = "bob@partner.example";

        public OpenKeysFixture()
        {
            string dll = Path.Combine(Project, "bin", "Debug", "net10.0", "OpenKeys.dll");
            // The build runs only when the Debug output is missing; an existing assembly is used
            // as it is.
            if (!File.Exists(dll))
            {
                Run("dotnet", $"build \"{Path.Combine(Project, "OpenKeys.csproj")}\"");
            }

            Directory.CreateDirectory(_Folder);
            RecipientCertificate = TestCertificates.CreateMailCertificate("CN=Bob Partner", X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.DigitalSignature, Recipient);
            File.WriteAllBytes(Path.Combine(_Folder, "bob.cer"), RecipientCertificate.RawData);

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            _Process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --port {port} --certificates \"{_Folder}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The first line says the endpoint listens; the rest is drained so the stand-in never blocks on its output.
            string started = _Process.StandardOutput.ReadLine();
            // Null means the output closed without a line, for instance because the process ended;
            // any other first line also counts as a failed start.
            if (started == null || !started.StartsWith("OpenKeys: listening", StringComparison.Ordinal))
            {
                if (!_Process.HasExited)
                {
                    _Process.Kill();
                }

                throw new InvalidOperationException("The OpenKeys stand-in did not start (its reason is on the test run's error output).");
            }

            Task.Run(() => _Process.StandardOutput.ReadToEnd());
            // BaseUrl ends with a slash, so paths such as "api/certificate/publish" can be
            // appended directly.
            BaseUrl = $"http://127.0.0.1:{port}/";
        }

        /// <summary>The address of the stand-in, ending with a slash.</summary>
        public string BaseUrl { get; }

        /// <summary>The certificate the stand-in holds for <see cref="Recipient"/>.</summary>
        public X509Certificate2 RecipientCertificate { get; }

        public void Dispose()
        {
            // WaitForExit after Kill makes sure the process has ended before its folder is
            // deleted.
            if (!_Process.HasExited)
            {
                _Process.Kill();
                _Process.WaitForExit();
            }

            _Process.Dispose();
            Directory.Delete(_Folder, true);
        }

        private static void Run(string file, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                // The output is read to its end before waiting, so the build never stalls on a
                // full output pipe.
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // A non-zero exit code of the build stops the fixture, with the command line in
                // the message.
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException($"{file} {arguments} failed.");
                }
            }
        }
    }
}
