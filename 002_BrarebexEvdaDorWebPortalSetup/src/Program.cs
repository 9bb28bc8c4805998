/*
 * Reads the local IIS site list and sends it over .NET Remoting IPC to a server object published
 * by another process. Main registers a client channel, gets a proxy for IIisDetectionServer, then
 * maps each site to a WebSite with its name, id and an HTTPS flag, sending all of them in one
 * ReportIisSites call.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

using Microsoft.Web.Administration;

using Brarebex.EvdaDor.Setup.Portal;

namespace Brarebex.EvdaDor.WebPortal.Setup
{
    static class Program
    {
        static void Main()
        {
            try
            {
                Trace.WriteLine("Enumerating IIS websites. Version: " + typeof(Program).Assembly.GetName().Version);
                Trace.WriteLine("Opening channel.");

                // The channel must be registered before the proxy is used, so the remote call has
                // an IPC transport. Mono's IPC channel (a Unix socket) cannot be secured: there it is registered
                // without it.
                ChannelServices.RegisterChannel(new IpcChannel("IISDetectionClient"), Type.GetType("Mono.Runtime") == null);

                Trace.WriteLine("Connecting to server.");

                // GetObject only builds a proxy; nothing connects until ReportIisSites runs, so a
                // missing server fails there and ends in the catch.
                var detectionServer = (IIisDetectionServer)Activator.GetObject(typeof(IIisDetectionServer), @"ipc://BrarebexMailGatewaySetup/IISDetection");

                Trace.WriteLine("Creating server manager.");

                using (var server = new ServerManager())
                {
                    Trace.WriteLine("Enumerating sites and reporting them to the setup.");

                    // ToArray reads the sites while the ServerManager is still open. A site counts
                    // as HTTPS only if some https binding has a non-empty certificate hash.
                    detectionServer.ReportIisSites(
                        server.Sites.Select(
                            s => new WebSite(
                                s.Name,
                                s.Id,
                                s.Bindings.Any(b =>
                                    Uri.UriSchemeHttps.Equals(b.Protocol) && b.CertificateHash != null && b.CertificateHash.Length > 0))).ToArray());
                }
            }
            catch (Exception ex)
            {
                // Failures are only traced and not rethrown, so the process still ends normally.
                Trace.WriteLine(ex.ToString());
            }
        }
    }
}
