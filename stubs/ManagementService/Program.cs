// Stand-in for the EvdaDor management service (see README): the web API that 011's EvdaDorClient calls, over HTTP
// on 127.0.0.1, answering from what it keeps in memory:
//   GET    api/dkimKeysConfiguration                  the DKIM key configurations
//   POST   api/dkimKeysConfiguration                  adds one (409 if its domain and name are held already)
//   GET|PUT|DELETE api/dkimKeysConfiguration/{domain}/{name}   reads, updates (its keys and selectors), deletes one
//   GET    api/people/ownedDomains                    the owned domains, each with the DKIM key configuration of its domain
//   POST   api/people/ownedDomains                    {"name", "tenantId"}: adds one (409 if held already)
//   PUT|DELETE api/people/ownedDomains/{domain}       {"tenantId"}: sets the tenant; deletes
// An unknown domain or name, and any other path, gives 404.
// Usage: dotnet ManagementService.dll --port <port>
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace ManagementService
{
    public static class Program
    {
        private static readonly List<JsonObject> _DkimKeys = new List<JsonObject>();
        private static readonly Dictionary<string, string> _OwnedDomains = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static int Main(string[] args)
        {
            if (args.Length != 2 || args[0] != "--port" || !int.TryParse(args[1], out var port))
            {
                Console.Error.WriteLine("Usage: ManagementService --port <port>");
                return 2;
            }

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            Console.WriteLine($"ManagementService: listening on http://127.0.0.1:{port}/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context.Request, context.Response);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"ManagementService: {context.Request.HttpMethod} {context.Request.Url}: {e}");
                    try { context.Response.StatusCode = 500; } catch (InvalidOperationException) { }
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private static void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            string method = request.HttpMethod;
            JsonObject body = null;
            if (request.HasEntityBody)
            {
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    body = JsonNode.Parse(reader.ReadToEnd())?.AsObject();
            }
            Console.WriteLine($"ManagementService: {method} {request.Url.PathAndQuery}");

            response.StatusCode = 404;
            if (path.Length >= 2 && path[0] == "api" && path[1] == "dkimKeysConfiguration")
            {
                JsonObject key = path.Length == 4 ? FindDkimKey(path[2], path[3]) : null;
                if (path.Length == 2 && method == "GET")
                    Reply(response, 200, new JsonArray(_DkimKeys.Select(k => k.DeepClone()).ToArray()));
                else if (path.Length == 2 && method == "POST")
                {
                    if (FindDkimKey((string)body["domain"], (string)body["name"]) != null)
                        response.StatusCode = 409;
                    else
                    {
                        _DkimKeys.Add(body);
                        response.StatusCode = 200;
                    }
                }
                else if (key != null && method == "GET")
                    Reply(response, 200, key.DeepClone());
                else if (key != null && method == "PUT")
                {
                    foreach (var name in new[] { "rsaSelector", "rsaPrivateKey", "edDsaKeySeed", "edDsaSelector" })
                        key[name] = body[name]?.DeepClone();
                    response.StatusCode = 200;
                }
                else if (key != null && method == "DELETE")
                {
                    _DkimKeys.Remove(key);
                    response.StatusCode = 200;
                }
            }
            else if (path.Length >= 3 && path[0] == "api" && path[1] == "people" && path[2] == "ownedDomains")
            {
                bool held = path.Length == 4 && _OwnedDomains.ContainsKey(path[3]);
                if (path.Length == 3 && method == "GET")
                    Reply(response, 200, new JsonArray(_OwnedDomains.Select(d => (JsonNode)OwnedDomain(d.Key, d.Value)).ToArray()));
                else if (path.Length == 3 && method == "POST")
                    response.StatusCode = _OwnedDomains.TryAdd((string)body["name"], (string)body["tenantId"]) ? 200 : 409;
                else if (held && method == "PUT")
                {
                    _OwnedDomains[path[3]] = (string)body["tenantId"];
                    response.StatusCode = 200;
                }
                else if (held && method == "DELETE")
                {
                    _OwnedDomains.Remove(path[3]);
                    response.StatusCode = 200;
                }
            }
        }

        private static JsonObject FindDkimKey(string domain, string name)
        {
            return _DkimKeys.FirstOrDefault(k => string.Equals((string)k["domain"], domain, StringComparison.OrdinalIgnoreCase) && string.Equals((string)k["name"], name, StringComparison.OrdinalIgnoreCase));
        }

        private static JsonObject OwnedDomain(string domain, string tenant)
        {
            JsonObject dkimKey = _DkimKeys.FirstOrDefault(k => string.Equals((string)k["domain"], domain, StringComparison.OrdinalIgnoreCase));
            return new JsonObject
            {
                ["domain"] = domain,
                ["certificateSummaries"] = new JsonArray(),
                ["pgpKeySummaries"] = new JsonArray(),
                ["tenant"] = tenant,
                ["dkim"] = dkimKey == null ? null : new JsonObject { ["name"] = (string)dkimKey["name"], ["domain"] = (string)dkimKey["domain"] }
            };
        }

        private static void Reply(HttpListenerResponse response, int status, JsonNode json)
        {
            byte[] data = Encoding.UTF8.GetBytes(json.ToJsonString());
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            response.OutputStream.Write(data, 0, data.Length);
        }
    }
}
