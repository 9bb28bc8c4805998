// Stand-in for SQL Server (see README): a logical TDS stream, on which messages are cut into packets.
using System;
using System.Collections.Generic;
using System.IO;

namespace SqlServer.Tds
{
    /// <summary>A TDS message the client sent: its type, the status of its first packet and its data.</summary>
    public sealed class TdsMessage
    {
        public const byte SqlBatch = 0x01, Rpc = 0x03, Response = 0x04, Attention = 0x06, TransactionManager = 0x0E, Login7 = 0x10, PreLogin = 0x12;

        public const byte StatusEndOfMessage = 0x01, StatusResetConnection = 0x08, StatusResetConnectionSkipTransaction = 0x10;

        public byte Type { get; set; }

        public byte Status { get; set; }

        public byte[] Data { get; set; }
    }

    /// <summary>
    /// One logical TDS stream: the TCP connection itself, or one SMP session of it under MARS. Joins the packets
    /// the client sends into messages and cuts the server's messages into packets of the negotiated size.
    /// </summary>
    public abstract class TdsChannel
    {
        private byte[] _Pending = new byte[8192];
        private int _PendingCount;
        private readonly MemoryStream _Message = new MemoryStream();
        private byte _MessageType;
        private byte _MessageStatus;
        private bool _InMessage;

        protected TdsChannel(TdsConnection connection)
        {
            Connection = connection;
        }

        public TdsConnection Connection { get; }

        /// <summary>Sends one whole TDS packet (header included).</summary>
        protected abstract void SendPacket(byte[] packet);

        /// <summary>Sends a message, cut into packets of the negotiated size; the last has the end-of-message bit.</summary>
        public void SendMessage(byte type, byte[] data)
        {
            var chunk = Connection.PacketSize - 8;
            var offset = 0;
            byte packetId = 1;
            do
            {
                var count = Math.Min(chunk, data.Length - offset);
                var last = offset + count >= data.Length;
                var packet = new byte[8 + count];
                packet[0] = type;
                packet[1] = last ? TdsMessage.StatusEndOfMessage : (byte)0;
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                packet[4] = (byte)(Connection.Spid >> 8);
                packet[5] = (byte)Connection.Spid;
                packet[6] = packetId++;
                Buffer.BlockCopy(data, offset, packet, 8, count);
                SendPacket(packet);
                offset += count;
            }
            while (offset < data.Length);
        }

        /// <summary>Takes bytes of the client's packets (in any cutting) and returns the messages they complete.</summary>
        public IList<TdsMessage> Receive(byte[] data, int offset, int count)
        {
            var messages = new List<TdsMessage>();
            if (_PendingCount + count > _Pending.Length)
                Array.Resize(ref _Pending, Math.Max(_Pending.Length * 2, _PendingCount + count));
            Buffer.BlockCopy(data, offset, _Pending, _PendingCount, count);
            _PendingCount += count;
            var start = 0;
            while (_PendingCount - start >= 8)
            {
                var length = (_Pending[start + 2] << 8) | _Pending[start + 3];
                if (length < 8)
                    throw new InvalidDataException($"A TDS packet of length {length}.");
                if (_PendingCount - start < length)
                    break;
                var type = _Pending[start];
                var status = _Pending[start + 1];
                if (!_InMessage)
                {
                    _InMessage = true;
                    _MessageType = type;
                    _MessageStatus = status;
                    _Message.SetLength(0);
                }
                _Message.Write(_Pending, start + 8, length - 8);
                start += length;
                if ((status & TdsMessage.StatusEndOfMessage) != 0 || type == TdsMessage.Attention)
                {
                    _InMessage = false;
                    messages.Add(new TdsMessage { Type = _MessageType, Status = _MessageStatus, Data = _Message.ToArray() });
                }
            }
            Buffer.BlockCopy(_Pending, start, _Pending, 0, _PendingCount - start);
            _PendingCount -= start;
            return messages;
        }
    }
}
