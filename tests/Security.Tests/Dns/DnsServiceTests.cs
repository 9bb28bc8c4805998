using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Brarebex.EvdaDor.Configuration;
using Brarebex.EvdaDor.Diagnostics;
using Brarebex.EvdaDor.DnsManagement;
using Brarebex.EvdaDor.Net;
using Brarebex.EvdaDor.ServiceConfiguration;
using Brarebex.Net;
using Security.Tests.Diagnostics;
using Xunit;

namespace Security.Tests.DnsLookup
{
    public class DnsServiceTests
    {
        /// <summary>
        /// A tiny DNS server on 127.0.0.1:53 answering from a table; unknown names get NXDOMAIN.
        /// </summary>
        private sealed class UdpResponder : IDisposable
        {
            /// <summary>
            /// Binding port 53 throws SocketException if another process already holds it.
            /// </summary>
            private readonly UdpClient _Udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 53));
            private readonly Dictionary<(string, ushort), byte[][]> _Records;

            public UdpResponder(Dictionary<(string, ushort), byte[][]> records)
            {
                _Records = records;
                // Started without awaiting; the loop ends when Dispose closes the socket and
                // ReceiveAsync throws ObjectDisposedException.
                Task.Run(Serve);
            }

            private async Task Serve()
            {
                while (true)
                {
                    UdpReceiveResult request;
                    try { request = await _Udp.ReceiveAsync(); }
                    catch (ObjectDisposedException) { return; }
                    var q = request.Buffer;
                    var labels = new List<string>();
                    // Skips the 12-byte DNS header; the question name starts right after it.
                    var i = 12;
                    // Each label is a length byte followed by that many ASCII bytes; a zero length
                    // ends the name.
                    while (q[i] != 0) { labels.Add(Encoding.ASCII.GetString(q, i + 1, q[i])); i += q[i] + 1; }
                    var type = (ushort)(q[i + 1] << 8 | q[i + 2]);
                    // Past the zero byte come two type bytes and two class bytes, so the question
                    // ends at i + 5.
                    var questionEnd = i + 5;
                    // Lookup is by lowercased name and type together. A known name asked for
                    // another type, such as A for partner.de, gets no answers and so NXDOMAIN.
                    _Records.TryGetValue((string.Join(".", labels).ToLowerInvariant(), type), out var answers);
                    var response = new List<byte>();
                    // Echoes the query ID and writes 0x81 then 0x80 for an answer or 0x83 for
                    // NXDOMAIN, with one question. The answer count fits in one byte.
                    response.AddRange(new[] { q[0], q[1], (byte)0x81, (byte)(answers == null ? 0x83 : 0x80), (byte)0, (byte)1, (byte)0, (byte)(answers?.Length ?? 0), (byte)0, (byte)0, (byte)0, (byte)0 });
                    response.AddRange(q.Skip(12).Take(questionEnd - 12));
                    foreach (var data in answers ?? new byte[0][])
                    {
                        // 0xC0 12 points back to the question name at offset 12. Class 1 and a TTL
                        // of 60 seconds follow, then the data length.
                        response.AddRange(new byte[] { 0xC0, 12, (byte)(type >> 8), (byte)type, 0, 1, 0, 0, 0, 60, (byte)(data.Length >> 8), (byte)data.Length });
                        response.AddRange(data);
                    }
                    await _Udp.SendAsync(response.ToArray(), response.Count, request.RemoteEndPoint);
                }
            }

            public void Dispose() => _Udp.Close();
        }

        /// <summary>
        /// Encodes a name as length-prefixed labels ending in zero: "mx.partner.de" becomes 2 m x 7
        /// partner 2 d e 0.
        /// </summary>
        private static byte[] Name(string name) => name.Split('.').SelectMany(l => new[] { (byte)l.Length }.Concat(Encoding.ASCII.GetBytes(l))).Concat(new byte[] { 0 }).ToArray();

        private sealed class NoOwnedDomains : IOwnedDomainsService
        {
            public ISet<string> GetOwnedDomains() => new HashSet<string>();

            public void Initialize()
            {
            }

            public bool Contains(Brarebex.Net.EmailAddress mailAddress) => false;

            public event EventHandler<OwnedDomainsChangedEventArgs> OwnedDomainsChanged { add { } remove { } }
        }

        private sealed class LocalDnsService : DnsService
        {
            public LocalDnsService(DiagnosticsTestEnvironment environment)
                : base(environment.ConfigurationManager, new NoOwnedDomains(), null, new InfiniTec.Diagnostics.Trace("DnsTest"))
            {
                // Nothing listens on 127.0.0.2:53, so each external query falls over to 127.0.0.1.
                UpdateDnsServerConfiguration(new DnsServerConfigurationElement { PrimaryServer = IPAddress.Parse("127.0.0.2"), SecondaryServer = IPAddress.Loopback });
            }
        }

        private static readonly Dictionary<(string, ushort), byte[][]> Records = new Dictionary<(string, ushort), byte[][]>
        {
            // MX data is the preference 10 followed by the host name. The A record is 192.0.2.25.
            // TXT data is one string with its length byte 11.
            [("partner.de", 15)] = new[] { new byte[] { 0, 10 }.Concat(Name("mx.partner.de")).ToArray() },
            [("mx.partner.de", 1)] = new[] { new byte[] { 192, 0, 2, 25 } },
            [("partner.de", 16)] = new[] { new[] { (byte)11 }.Concat(Encoding.ASCII.GetBytes("v=spf1 -all")).ToArray() },
        };

        [Fact]
        public async Task ResolvesMxTxtAndAFromTheSecondServerWhenTheFirstFails()
        {
            using (var environment = new DiagnosticsTestEnvironment(string.Empty))
            using (new UdpResponder(Records))
            {
                IDnsService service = new LocalDnsService(environment);

                var mx = await service.TryGetMxEntryAsync("partner.de", CancellationToken.None, false, DnsResolverType.Auto);
                var txt = await service.TryGetTextEntriesAsync("partner.de", CancellationToken.None, false, DnsResolverType.Auto);
                var host = await service.TryGetHostEntryAsync("mx.partner.de", CancellationToken.None, false, DnsResolverType.Auto);

                Assert.Equal(DnsStatusCode.Ok, mx.Status);
                var entry = Assert.Single(mx.Result);
                // The MX entry already carries the host's address, so the service also resolved
                // mx.partner.de's A record through the responder.
                Assert.Equal(("mx.partner.de", 10, IPAddress.Parse("192.0.2.25")), (entry.Name, entry.Priority, entry.Addresses.Single()));
                Assert.Equal("v=spf1 -all", Assert.Single(txt.Result));
                Assert.Equal(DnsSecStatus.Insecure, txt.DnsSecStatus);
                Assert.Equal(IPAddress.Parse("192.0.2.25"), Assert.Single(host.Result));
                Assert.Equal("mx.partner.de", host.TargetHostName);
                // Names absent from Records get NXDOMAIN from the responder, which must surface as
                // NoSuchDomain for both text and host lookups.
                Assert.Equal(DnsStatusCode.NoSuchDomain, (await service.TryGetTextEntriesAsync("nothing.partner.de", CancellationToken.None, false, DnsResolverType.Auto)).Status);
                Assert.Equal(DnsStatusCode.NoSuchDomain, (await service.TryGetHostEntryAsync("nothing.partner.de", CancellationToken.None, false, DnsResolverType.Auto)).Status);
            }
        }

        [Fact]
        public async Task MonitoringRaisesAnIssueForAMissingEntry()
        {
            var previous = Brarebex.Net.Dns.Instance;
            using (var environment = new DiagnosticsTestEnvironment(string.Empty))
            using (new UdpResponder(Records))
            {
                try
                {
                    // DnsMonitoringService is given no DNS service, so the static instance is
                    // replaced here and restored in finally.
                    Brarebex.Net.Dns.Instance = new LocalDnsService(environment);
                    var issues = new IssueService(environment.ConfigurationManager);
                    var monitoring = new DnsMonitoringService(new Lazy<IIssueService>(() => issues), new DiagnosticsService(environment.ConfigurationManager));

                    monitoring.AddRequiredDnsEntry("partner.de", "SPF", DnsEntryType.Text, () => "Sender policy");
                    monitoring.AddRequiredDnsEntry("_dmarc.partner.de", "DMARC", DnsEntryType.Text, () => "Sender policy");
                    monitoring.AddRequiredDnsEntry("mx.partner.de", "Unchecked", DnsEntryType.None, () => "Sender policy");
                    var statuses = (await monitoring.GetAllAsync(CancellationToken.None)).ToDictionary(e => e.Name, e => e.Status);

                    Assert.Equal(DnsStatusCode.Ok, statuses["SPF"]);
                    Assert.Equal(DnsStatusCode.NoSuchDomain, statuses["DMARC"]);
                    // Asserted as NameServerFailure for an entry registered with
                    // DnsEntryType.None, although its A record exists.
                    Assert.Equal(DnsStatusCode.NameServerFailure, statuses["Unchecked"]);
                    // The issue may appear only after GetAllAsync returns, so the test polls up to
                    // 100 times at 50 ms, about five seconds in total.
                    for (var i = 0; i < 100 && issues.GetIssues().All(e => e.Issue.Id != "DnsEntryMissingIssue__dmarc.partner.de"); i++)
                        await Task.Delay(50);
                    // Only the DMARC entry yields a DnsEntryMissingIssue. The Unchecked entry
                    // raises none, and the issue's id is built from the entry's name.
                    var issue = Assert.Single(issues.GetIssues(), e => e.Issue is DnsEntryMissingIssue);
                    Assert.Equal(("DnsEntryMissingIssue__dmarc.partner.de", IssueStatus.Pending), (issue.Issue.Id, issue.Status));
                }
                finally
                {
                    Brarebex.Net.Dns.Instance = previous;
                }
            }
        }
    }
}
