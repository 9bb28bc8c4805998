using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Brarebex.Net
{
	/// <summary>
	/// Provides the <see cref="IDns" /> instance the application uses for DNS lookups.
	/// </summary>
	public static class Dns
	{
		private static IDns _Instance = new SystemDns();

		/// <summary>
		/// Gets or sets the DNS implementation. By default, queries go to the DNS servers configured on
		/// the network interfaces of this machine, without DNSSEC validation; a service replaces it with
		/// its configured implementation at startup.
		/// </summary>
		[NotNull]
		public static IDns Instance
		{
			get => _Instance;
			set => _Instance = value ?? throw new ArgumentNullException(nameof(value));
		}

		/// <summary>
		/// Sends queries over UDP (RFC 1035) with an EDNS(0) buffer of 4096 bytes (RFC 6891), and repeats
		/// a truncated answer over TCP. The servers are tried in turn until one answers.
		/// </summary>
		private sealed class SystemDns : IDns
		{
			private const ushort TxtRecordType = 16;
			private const ushort OptRecordType = 41;
			private const ushort InternetClass = 1;
			private const ushort UdpPayloadSize = 4096;
			private const int DnsPort = 53;
			private static readonly TimeSpan QueryTimeout = TimeSpan.FromSeconds(5);

			private readonly Random _Random = new Random();

			public async Task<DnsResult<string>> TryGetTextEntriesAsync(string domain, CancellationToken cancellationToken, bool disableDnsSec)
			{
				byte[] query;
				ushort id;
				lock (_Random)
				{
					id = (ushort)_Random.Next(0, ushort.MaxValue + 1);
				}

				try
				{
					query = BuildQuery(id, domain, TxtRecordType);
				}
				catch (ArgumentException)
				{
					return new DnsResult<string>(domain, DnsStatusCode.InvalidQuery);
				}

				foreach (var server in GetServers())
				{
					cancellationToken.ThrowIfCancellationRequested();
					byte[] response;
					try
					{
						response = await QueryUdpAsync(server, query, id, cancellationToken).ConfigureAwait(false);
						if (response != null && (response[2] & 0x02) != 0)
						{
							response = await QueryTcpAsync(server, query, id, cancellationToken).ConfigureAwait(false);
						}
					}
					catch (Exception ex) when (ex is SocketException || ex is IOException || ex is ObjectDisposedException)
					{
						continue;
					}

					if (response == null)
					{
						continue;
					}

					var responseCode = (DnsStatusCode)(response[3] & 0x0F);
					if (responseCode == DnsStatusCode.NameServerFailure || responseCode == DnsStatusCode.Refused)
					{
						continue;
					}

					if (responseCode != DnsStatusCode.Ok)
					{
						return new DnsResult<string>(domain, responseCode);
					}

					try
					{
						return new DnsResult<string>(domain, ReadTextRecords(response));
					}
					catch (InvalidDataException)
					{
						return new DnsResult<string>(domain, DnsStatusCode.FormatError);
					}
				}

				return new DnsResult<string>(domain, DnsStatusCode.NameServerFailure);
			}

			private static IEnumerable<IPAddress> GetServers()
			{
				try
				{
					return NetworkInterface.GetAllNetworkInterfaces()
						.Where(n => n.OperationalStatus == OperationalStatus.Up)
						.SelectMany(n => n.GetIPProperties().DnsAddresses)
						.Where(a => a.AddressFamily == AddressFamily.InterNetwork || (a.AddressFamily == AddressFamily.InterNetworkV6 && !a.IsIPv6SiteLocal))
						.Distinct()
						.ToList();
				}
				catch (NetworkInformationException)
				{
					return Enumerable.Empty<IPAddress>();
				}
			}

			private static byte[] BuildQuery(ushort id, string domain, ushort recordType)
			{
				if (string.IsNullOrWhiteSpace(domain))
				{
					throw new ArgumentException("The domain name is empty.", nameof(domain));
				}

				var asciiName = new IdnMapping().GetAscii(domain.TrimEnd('.'));
				if (asciiName.Length > 253)
				{
					throw new ArgumentException("The domain name is too long.", nameof(domain));
				}

				using (var stream = new MemoryStream())
				{
					WriteUInt16(stream, id);
					WriteUInt16(stream, 0x0100);
					WriteUInt16(stream, 1);
					WriteUInt16(stream, 0);
					WriteUInt16(stream, 0);
					WriteUInt16(stream, 1);

					foreach (var label in asciiName.Split('.'))
					{
						if (label.Length == 0 || label.Length > 63)
						{
							throw new ArgumentException("The domain name has an empty or too long label.", nameof(domain));
						}

						stream.WriteByte((byte)label.Length);
						var bytes = Encoding.ASCII.GetBytes(label);
						stream.Write(bytes, 0, bytes.Length);
					}

					stream.WriteByte(0);
					WriteUInt16(stream, recordType);
					WriteUInt16(stream, InternetClass);

					// OPT pseudo record: root name, type, payload size as class, zero TTL and no data.
					stream.WriteByte(0);
					WriteUInt16(stream, OptRecordType);
					WriteUInt16(stream, UdpPayloadSize);
					WriteUInt16(stream, 0);
					WriteUInt16(stream, 0);
					WriteUInt16(stream, 0);
					return stream.ToArray();
				}
			}

			private static async Task<byte[]> QueryUdpAsync(IPAddress server, byte[] query, ushort id, CancellationToken cancellationToken)
			{
				using (var client = new UdpClient(server.AddressFamily))
				using (cancellationToken.Register(client.Close))
				{
					client.Connect(server, DnsPort);
					await client.SendAsync(query, query.Length).ConfigureAwait(false);

					var deadline = DateTime.UtcNow + QueryTimeout;
					while (true)
					{
						var remaining = deadline - DateTime.UtcNow;
						if (remaining <= TimeSpan.Zero)
						{
							return null;
						}

						var receiveTask = client.ReceiveAsync();
						if (await Task.WhenAny(receiveTask, Task.Delay(remaining, cancellationToken)).ConfigureAwait(false) != receiveTask)
						{
							cancellationToken.ThrowIfCancellationRequested();
							return null;
						}

						var response = (await receiveTask.ConfigureAwait(false)).Buffer;
						// Answers with another id are stray or spoofed and are ignored.
						if (IsResponseTo(response, id))
						{
							return response;
						}
					}
				}
			}

			private static async Task<byte[]> QueryTcpAsync(IPAddress server, byte[] query, ushort id, CancellationToken cancellationToken)
			{
				using (var client = new TcpClient(server.AddressFamily))
				using (cancellationToken.Register(client.Close))
				{
					var connectTask = client.ConnectAsync(server, DnsPort);
					if (await Task.WhenAny(connectTask, Task.Delay(QueryTimeout, cancellationToken)).ConfigureAwait(false) != connectTask)
					{
						cancellationToken.ThrowIfCancellationRequested();
						return null;
					}

					await connectTask.ConfigureAwait(false);
					var stream = client.GetStream();
					stream.ReadTimeout = (int)QueryTimeout.TotalMilliseconds;

					var message = new byte[query.Length + 2];
					message[0] = (byte)(query.Length >> 8);
					message[1] = (byte)query.Length;
					Buffer.BlockCopy(query, 0, message, 2, query.Length);
					await stream.WriteAsync(message, 0, message.Length, cancellationToken).ConfigureAwait(false);

					var lengthPrefix = await ReadExactlyAsync(stream, 2, cancellationToken).ConfigureAwait(false);
					var response = await ReadExactlyAsync(stream, (lengthPrefix[0] << 8) | lengthPrefix[1], cancellationToken).ConfigureAwait(false);
					return IsResponseTo(response, id) ? response : null;
				}
			}

			private static async Task<byte[]> ReadExactlyAsync(Stream stream, int count, CancellationToken cancellationToken)
			{
				var buffer = new byte[count];
				var offset = 0;
				while (offset < count)
				{
					var read = await stream.ReadAsync(buffer, offset, count - offset, cancellationToken).ConfigureAwait(false);
					if (read == 0)
					{
						throw new IOException("The DNS server closed the connection.");
					}

					offset += read;
				}

				return buffer;
			}

			private static bool IsResponseTo(byte[] response, ushort id)
			{
				return response.Length >= 12 && ((response[0] << 8) | response[1]) == id && (response[2] & 0x80) != 0;
			}

			/// <summary>
			/// Reads the TXT records of the answer section; the character strings of one record are
			/// joined without separator (RFC 6376, section 3.6.2.2). Other records, such as CNAMEs on
			/// the way, are skipped.
			/// </summary>
			private static List<string> ReadTextRecords(byte[] response)
			{
				var questionCount = ReadUInt16(response, 4);
				var answerCount = ReadUInt16(response, 6);
				var offset = 12;

				for (var i = 0; i < questionCount; i++)
				{
					offset = SkipName(response, offset) + 4;
				}

				var records = new List<string>();
				for (var i = 0; i < answerCount; i++)
				{
					offset = SkipName(response, offset);
					var type = ReadUInt16(response, offset);
					var dataLength = ReadUInt16(response, offset + 8);
					offset += 10;
					var end = offset + dataLength;
					if (end > response.Length)
					{
						throw new InvalidDataException("The DNS answer is truncated.");
					}

					if (type == TxtRecordType)
					{
						var text = new StringBuilder();
						var position = offset;
						while (position < end)
						{
							int length = response[position++];
							if (position + length > end)
							{
								throw new InvalidDataException("The TXT record is malformed.");
							}

							text.Append(Encoding.UTF8.GetString(response, position, length));
							position += length;
						}

						records.Add(text.ToString());
					}

					offset = end;
				}

				return records;
			}

			private static int SkipName(byte[] message, int offset)
			{
				while (true)
				{
					if (offset >= message.Length)
					{
						throw new InvalidDataException("The DNS name is truncated.");
					}

					int length = message[offset];
					if (length == 0)
					{
						return offset + 1;
					}

					if ((length & 0xC0) == 0xC0)
					{
						return offset + 2;
					}

					offset += length + 1;
				}
			}

			private static ushort ReadUInt16(byte[] message, int offset)
			{
				if (offset + 2 > message.Length)
				{
					throw new InvalidDataException("The DNS message is truncated.");
				}

				return (ushort)((message[offset] << 8) | message[offset + 1]);
			}

			private static void WriteUInt16(Stream stream, ushort value)
			{
				stream.WriteByte((byte)(value >> 8));
				stream.WriteByte((byte)value);
			}
		}
	}
}
