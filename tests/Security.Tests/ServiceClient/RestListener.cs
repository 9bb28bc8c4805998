/*
 * Runs one background loop that takes each HTTP request in turn, logs it under a lock and answers
 * it from a table of canned replies; tests fill the table through the indexer before making calls
 * and read Requests afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Security.Tests.ServiceClient
{
    /// <summary>
    /// An HTTP listener on 127.0.0.1 in place of the management service: it answers "METHOD path" with the JSON set
    /// for it (or nothing) and the status <see cref="Status"/>, and keeps each request as "METHOD path body" (JSON
    /// bodies without their indentation).
    /// </summary>
    internal sealed class RestListener : IDisposable
    {
        private readonly HttpListener _Listener = new HttpListener();
        private readonly Dictionary<string, string> _Replies = new Dictionary<string, string>();
        public readonly List<string> Requests = new List<string>();
        public readonly Uri BaseUri;
        public int Status = 200;

        public RestListener()
        {
            // Port 0 lets the OS pick a free loopback port; the probe is stopped at once so that
            // HttpListener can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            BaseUri = new Uri($"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/");
            probe.Stop();
            _Listener.Prefixes.Add(BaseUri.ToString());
            _Listener.Start();
            Task.Run(Serve);
        }

        /// <summary>
        /// Set-only so tests can use index initializers; a repeated key overwrites the earlier
        /// reply.
        /// </summary>
        public string this[string request] { set => _Replies[request] = value; }

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                // Closing the listener in Dispose makes GetContextAsync throw, which ends the
                // loop.
                try { context = await _Listener.GetContextAsync(); }
                catch (Exception) { return; }
                string request = context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery;
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                // Only JSON bodies are reparsed and written compact, so expected bodies don't
                // depend on the client's formatting; other bodies are logged raw.
                if (context.Request.ContentType?.StartsWith("application/json") == true)
                    body = JToken.Parse(body).ToString(Formatting.None);
                // The request is logged before the response is closed, so by the time the client
                // has its answer the entry is there to read.
                lock (Requests)
                    Requests.Add(request + (body.Length > 0 ? " " + body : ""));
                // The status is set before any body is written, for every request, whether it has
                // a reply or not.
                context.Response.StatusCode = Status;
                if (_Replies.TryGetValue(request, out string reply))
                {
                    byte[] data = Encoding.UTF8.GetBytes(reply);
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(data, 0, data.Length);
                }
                context.Response.Close();
            }
        }

        public void Dispose() => _Listener.Close();
    }
}
