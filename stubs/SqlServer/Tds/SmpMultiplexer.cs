// Stand-in for SQL Server (see README): the Session Multiplexing Protocol ([MC-SMP]) that the client speaks
// under MARS after the login: each SMP session is one logical TDS stream of the connection.
using System;
using System.Collections.Generic;
using System.IO;

namespace SqlServer.Tds
{
    /// <summary>Reads SMP packets from the connection, hands their data to the sessions and sends their packets within the client's window.</summary>
    public sealed class SmpMultiplexer
    {
        public const byte Smid = 0x53, Syn = 0x01, Ack = 0x02, Fin = 0x04, Data = 0x08;

        /// <summary>How many packets a session lets the client send before the next acknowledgement.</summary>
        private const uint InitialWindow = 4;

        private readonly TdsConnection _Connection;
        private readonly Stream _Stream;
        private readonly object _WriteLock = new object();
        private readonly Dictionary<ushort, Session> _Sessions = new Dictionary<ushort, Session>();

        public SmpMultiplexer(TdsConnection connection, Stream stream)
        {
            _Connection = connection;
            _Stream = stream;
        }

        /// <summary>Serves SMP packets until the client closes the connection.</summary>
        public void Run()
        {
            var header = new byte[16];
            while (TdsConnection.ReadExactly(_Stream, header, 16))
            {
                if (header[0] != Smid)
                    throw new InvalidDataException($"Not an SMP packet: 0x{header[0]:X2}.");
                var flags = header[1];
                var id = BitConverter.ToUInt16(header, 2);
                var length = BitConverter.ToInt32(header, 4);
                var window = BitConverter.ToUInt32(header, 12);
                var data = new byte[Math.Max(0, length - 16)];
                if (!TdsConnection.ReadExactly(_Stream, data, data.Length))
                    break;
                Session session;
                switch (flags)
                {
                    case Syn:
                        _Sessions[id] = new Session(this, id);
                        break;
                    case Ack:
                        if (_Sessions.TryGetValue(id, out session))
                        {
                            session.PeerWindow = window;
                            session.Pump();
                        }
                        break;
                    case Fin:
                        if (_Sessions.TryGetValue(id, out session))
                        {
                            _Sessions.Remove(id);
                            session.Close();
                        }
                        break;
                    case Data:
                        if (!_Sessions.TryGetValue(id, out session))
                            throw new InvalidDataException($"SMP data for the unknown session {id}.");
                        session.PeerWindow = window;
                        session.ReceiveWindow++;
                        foreach (var message in session.Receive(data, 0, data.Length))
                            _Connection.Handle(session, message);
                        session.AcknowledgeIfDue();
                        session.Pump();
                        break;
                    default:
                        throw new InvalidDataException($"SMP flags 0x{flags:X2}.");
                }
            }
        }

        private void Write(byte flags, ushort id, uint sequence, uint window, byte[] packet)
        {
            var header = new byte[16];
            header[0] = Smid;
            header[1] = flags;
            BitConverter.GetBytes(id).CopyTo(header, 2);
            BitConverter.GetBytes(16 + (packet?.Length ?? 0)).CopyTo(header, 4);
            BitConverter.GetBytes(sequence).CopyTo(header, 8);
            BitConverter.GetBytes(window).CopyTo(header, 12);
            lock (_WriteLock)
            {
                _Stream.Write(header, 0, 16);
                if (packet != null)
                    _Stream.Write(packet, 0, packet.Length);
                _Stream.Flush();
            }
        }

        /// <summary>One SMP session: a TDS stream whose packets go out as SMP DATA while the client's window allows.</summary>
        private sealed class Session : TdsChannel
        {
            private readonly SmpMultiplexer _Multiplexer;
            private readonly ushort _Id;
            private readonly Queue<byte[]> _Outgoing = new Queue<byte[]>();
            private uint _Sequence;
            private uint _AcknowledgedWindow = InitialWindow;
            private bool _Closed;

            public Session(SmpMultiplexer multiplexer, ushort id)
                : base(multiplexer._Connection)
            {
                _Multiplexer = multiplexer;
                _Id = id;
            }

            /// <summary>The client's window: a DATA packet may go out while its sequence number is below it.</summary>
            public uint PeerWindow { get; set; } = InitialWindow;

            /// <summary>The window this side grants: one more for each packet received (they are taken at once).</summary>
            public uint ReceiveWindow { get; set; } = InitialWindow;

            protected override void SendPacket(byte[] packet)
            {
                if (_Closed)
                    return;
                _Outgoing.Enqueue(packet);
                Pump();
            }

            /// <summary>Sends the queued packets the client's window allows.</summary>
            public void Pump()
            {
                while (!_Closed && _Outgoing.Count > 0 && _Sequence + 1 < PeerWindow)
                {
                    _Sequence++;
                    _AcknowledgedWindow = ReceiveWindow;
                    _Multiplexer.Write(Data, _Id, _Sequence, ReceiveWindow, _Outgoing.Dequeue());
                }
            }

            /// <summary>Grants the client a new window once it has used most of the last one.</summary>
            public void AcknowledgeIfDue()
            {
                if (!_Closed && ReceiveWindow - _AcknowledgedWindow >= 2)
                {
                    _AcknowledgedWindow = ReceiveWindow;
                    _Multiplexer.Write(Ack, _Id, _Sequence, ReceiveWindow, null);
                }
            }

            /// <summary>The client closed the session: answers FIN and drops what was not sent.</summary>
            public void Close()
            {
                if (_Closed)
                    return;
                _Multiplexer.Write(Fin, _Id, _Sequence, ReceiveWindow, null);
                _Closed = true;
                _Outgoing.Clear();
            }
        }
    }
}
