// Stand-in for the OpenKeys key directory (see README): HTTP on 127.0.0.1, answering
//   GET  /api/certificate/{domain}/{localPart}/   the certificates held for the address: one as DER, several as PKCS#7 (404 if none)
//   POST /api/certificate/publish                 {"FullName", "SerializedCertificate" (Base64 DER), "Overwrite"}:
//                                                 201 Created, or 400 with {"Code", "CertificateErrors"}
// Every request needs an "Authorization: Bearer <key>" header (401 otherwise); the key itself is not checked.
// Usage: dotnet OpenKeys.dll --port <port> [--certificates <folder of .cer/.crt/.pem files held from the start>]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;

namespace OpenKeys
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i + 1 < args.Length; i += 2)
                options[args[i]] = args[i + 1];
            if (!options.TryGetValue("--port", out var portText) || !int.TryParse(portText, out var port))
            {
                Console.Error.WriteLine("Usage: OpenKeys --port <port> [--certificates <folder>]");
                return 2;
            }

            var directory = new CertificateDirectory();
            if (options.TryGetValue("--certificates", out var folder))
            {
                foreach (var file in Directory.EnumerateFiles(folder).Where(f => new[] { ".cer", ".crt", ".pem" }.Contains(Path.GetExtension(f).ToLowerInvariant())))
                    directory.Add(X509CertificateLoader.LoadCertificateFromFile(file));
            }

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"OpenKeys: listening on http://127.0.0.1:{port}/");
            var server = new Server(directory);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    server.Handle(context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"OpenKeys: {context.Request.HttpMethod} {context.Request.Url}: {e}");
                    try { context.Response.StatusCode = 500; } catch (InvalidOperationException) { }
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }
    }
}
