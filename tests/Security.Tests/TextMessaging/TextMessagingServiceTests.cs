/*
 * Runs the text messaging service against its configured HTTP provider profiles, all pointed at
 * one local HttpListener. The listener records each request and answers in the format of the
 * gateway its path selects. FreePort picks the port, Profile builds a loopback profile for it, and
 * Answer writes the reply for each path. The test stores the profiles in a mapped configuration
 * file, initializes the service, sends through each profile and compares both the results and the
 * recorded query strings. The listener loop and the test share only the request queue.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Brarebex.Configuration;
using Brarebex.EvdaDor.Configuration;
using Brarebex.EvdaDor.Data;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.Replication;
using Brarebex.EvdaDor.TextMessaging;
using Security.Tests.Diagnostics;
using Unity;
using Xunit;

namespace Security.Tests.TextMessaging
{
    /// <summary>
    /// The text messaging service sends through the provider profiles of its configuration section; the
    /// profiles point at an HttpListener on 127.0.0.1 that answers as each gateway does.
    /// </summary>
    public class TextMessagingServiceTests
    {
        /// <summary>
        /// Binding to port 0 lets the operating system choose an unused loopback port, which is
        /// read and released again so the HttpListener can take it.
        /// </summary>
        private static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        /// <summary>
        /// Every profile uses default country code 0049, so a national number reaches the gateway
        /// with that prefix; the template passes sender, recipient, body and username as query
        /// parameters, which the listener loop reads back.
        /// </summary>
        private static T Profile<T>(string name, int port, string path) where T : HttpTextMessageProviderConfigurationElement, new() => new T
        {
            Name = name, Hostname = "127.0.0.1", Port = port, ProtocolEncryption = ProtocolEncryption.None, Sender = "Gateway", DefaultCountryCode = "0049", Username = "user",
            RelativePathTemplate = path + "?from={sender}&to={recipient}&text={body}&user={username}",
        };

        // The gateways' answers: AnySMS in XML, CM Telecom an empty body, TynTec the id after "MessageID(s):",
        // WhateverMobile name=value lines (with 400 and an error code for a refused number).
        private static void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath, to = context.Request.QueryString["to"], body;
            int status = 200;
            switch (path)
            {
                case "/anysms": body = "<response><error>0</error><msgid>A1</msgid></response>"; break;
                case "/cm": body = string.Empty; break;
                case "/tyntec": body = "MessageID(s):\nT1"; break;
                // Any other path, here /wm, answers with name=value lines; recipient 00491, made
                // from "+49 1", is refused with status 400 and error code 12.
                default:
                    if (to == "00491") { status = 400; body = "Errorcode=12\r\nErrortext=Invalid number\r\n"; }
                    else body = "id=W1\r\n";
                    break;
            }
            context.Response.StatusCode = status;
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        [Fact]
        public void SendsThroughEachConfiguredProviderAndReportsRefusedNumbers()
        {
            int port = FreePort();
            var requests = new ConcurrentQueue<string>();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // Requests are served one at a time and recorded as path, to, text, user and gw in
            // arrival order; GetContext throws once the listener is closed, and that ends the
            // task.
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    requests.Enqueue(context.Request.Url.AbsolutePath + " " + context.Request.QueryString["to"] + " " + context.Request.QueryString["text"] + " " + context.Request.QueryString["user"] + " " + context.Request.QueryString["gw"]);
                    Answer(context);
                }
            });

            using (var environment = new DiagnosticsTestEnvironment(string.Empty))
            try
            {
                var manager = new MappedConfigurationManager
                {
                    Configuration = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(environment.Folder, "Sms.config") }, ConfigurationUserLevel.None)
                };
                var section = TextMessageServiceConfigurationSection.Create(manager);
                var anySms = Profile<AnySmsHttpTextMessageProviderConfigurationElement>("any", port, "/anysms");
                // Only this profile gets a gateway value and the &gw={gateway} parameter, so only
                // the /anysms line ends with 3 and the others end with an empty field.
                anySms.Gateway = 3;
                anySms.RelativePathTemplate += "&gw={gateway}";
                section.Providers.AddRange(new HttpTextMessageProviderConfigurationElement[]
                {
                    anySms,
                    Profile<CmTelecomHttpTextMessageProviderConfigurationElement>("cm", port, "/cm"),
                    Profile<TynTecHttpTextMessageProviderConfigurationElement>("tyntec", port, "/tyntec"),
                    Profile<WhateverMobileTextMessageProviderConfigurationElement>("wm", port, "/wm"),
                });

                var replication = new ServerReplicationService(new Lazy<IDatabaseService>(() => throw new InvalidOperationException("No SQL Server is configured.")),
                                                               new UncheckedDatabaseMonitor(), new DiagnosticsService(environment.ConfigurationManager), new IssueService(environment.ConfigurationManager));
                ITextMessagingService service = new TextMessagingService(new Lazy<IConfigurationManager>(() => manager), new UnityContainer(), new Lazy<IReplicationService>(() => replication));
                service.Initialize();

                Assert.Equal(160, service.GetMaximumNotificationLength("tyntec"));
                // Each profile sends the same text to one recipient and yields a single result:
                // the message id on success (empty for the /cm reply), otherwise the error
                // message, so a failure shows as a mismatching string.
                Assert.Equal(new[] { "A1", string.Empty, "T1", "W1" },
                             new[] { "any", "cm", "tyntec", "wm" }.Select(p => service.SendNotification("Hello World", new[] { "0171 23-45" }, p).Single()).Select(r => r.Success ? r.NotificationId : r.ErrorMessage));
                // The recorded recipient shows the normalizing: 0171 23-45 loses its leading zero,
                // space and dash and gains the country code 0049, giving 00491712345.
                Assert.Equal(new[] { "/anysms 00491712345 Hello World user 3", "/cm 00491712345 Hello World user ", "/tyntec 00491712345 Hello World user ", "/wm 00491712345 Hello World user " }, requests);

                // A refused number gives the gateway's code and text; a number without a leading zero or "+" can't be sent at all.
                NotificationResult[] results = service.SendNotification("Hi", new[] { "+49 1", "171" }, "wm").ToArray();
                Assert.Equal(new object[] { false, 12, "Invalid number" }, new object[] { results[0].Success, results[0].ErrorCode, results[0].ErrorMessage });
                // 171 has neither a leading zero nor a plus sign, so its result carries -1 instead
                // of a gateway error code.
                Assert.Equal(-1, results[1].ErrorCode);
                Assert.Contains("must start with a zero digit", results[1].ErrorMessage);

                // ToArray enumerates the result inside the lambda, so the exception is caught
                // whether the call itself raises it or the enumeration does.
                Assert.Throws<NotificationProfileNotFoundException>(() => service.SendNotification("Hi", new[] { "01" }, "missing").ToArray());
            }
            finally
            {
                // Closing here ends the listener loop even when an assertion has failed.
                listener.Close();
            }
        }
    }
}
