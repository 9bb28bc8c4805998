// Stand-in for SQL Server (see README): one client connection: PRELOGIN, LOGIN7, then SQL batches, RPC calls,
// transaction manager requests and attentions, directly on the connection or on its SMP sessions under MARS.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace SqlServer.Tds
{
    /// <summary>Serves one TCP connection of a client on its own thread.</summary>
    public sealed class TdsConnection
    {
        /// <summary>The version the server reports: SQL Server 2016 (13.0).</summary>
        public const byte VersionMajor = 13, VersionMinor = 0;

        public const int VersionBuild = 4001;

        private static readonly string _ServerName = Environment.MachineName;

        /// <summary>The RPC procedures the client names by number (ProcID).</summary>
        private static readonly string[] _ProcedureNames =
        {
            null, "sp_cursor", "sp_cursoropen", "sp_cursorprepare", "sp_cursorexecute", "sp_cursorprepexec", "sp_cursorunprepare",
            "sp_cursorfetch", "sp_cursoroption", "sp_cursorclose", "sp_executesql", "sp_prepare", "sp_execute", "sp_prepexec",
            "sp_prepexecrpc", "sp_unprepare",
        };

        private readonly IQueryEngine _Engine;
        private readonly TcpClient _Client;
        private readonly object _Lock = new object();
        private ISession _Session;
        private string _LoginDatabase;
        private string _ClientDatabase;

        /// <summary>The descriptor of the transaction the client knows of (ENVCHANGE), 0 for none.</summary>
        private long _Transaction;
        private long _LastTransaction;

        public TdsConnection(IQueryEngine engine, TcpClient client, int spid)
        {
            _Engine = engine;
            _Client = client;
            Spid = spid;
        }

        /// <summary>The session id the packets carry.</summary>
        public int Spid { get; }

        /// <summary>The packet size: 4096 until the login sets the one the client asked for.</summary>
        public int PacketSize { get; private set; } = 4096;

        /// <summary>Serves the connection until the client closes it; any failure just ends it.</summary>
        public void Run()
        {
            try
            {
                using (_Client)
                using (var stream = _Client.GetStream())
                {
                    var channel = new StreamChannel(this, stream);
                    var mars = false;
                    var loggedIn = false;
                    var buffer = new byte[65536];
                    while (!loggedIn)
                    {
                        var read = stream.Read(buffer, 0, buffer.Length);
                        if (read == 0)
                            return;
                        foreach (var message in channel.Receive(buffer, 0, read))
                        {
                            if (message.Type == TdsMessage.PreLogin)
                                mars = PreLogin(channel, message.Data);
                            else if (message.Type == TdsMessage.Login7)
                            {
                                if (!Login(channel, message.Data))
                                    return;
                                loggedIn = true;
                            }
                            else
                                return;
                        }
                    }
                    if (mars)
                    {
                        new SmpMultiplexer(this, stream).Run();
                        return;
                    }
                    while (true)
                    {
                        var read = stream.Read(buffer, 0, buffer.Length);
                        if (read == 0)
                            return;
                        foreach (var message in channel.Receive(buffer, 0, read))
                            Handle(channel, message);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
                // The client went away.
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"SqlServer: connection {Spid} ended: {e}");
            }
            finally
            {
                lock (_Lock)
                {
                    try
                    {
                        _Session?.Dispose();
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine($"SqlServer: closing session {Spid}: {e.Message}");
                    }
                    _Session = null;
                }
            }
        }

        /// <summary>Reads exactly count bytes; false when the stream ends first.</summary>
        public static bool ReadExactly(Stream stream, byte[] buffer, int count)
        {
            var offset = 0;
            while (offset < count)
            {
                var read = stream.Read(buffer, offset, count - offset);
                if (read == 0)
                    return false;
                offset += read;
            }
            return true;
        }

        /// <summary>Answers PRELOGIN: the version, encryption not supported, MARS as the client asked; returns whether MARS is on.</summary>
        private bool PreLogin(TdsChannel channel, byte[] data)
        {
            var mars = false;
            for (var i = 0; i < data.Length && data[i] != 0xFF; i += 5)
            {
                var offset = (data[i + 1] << 8) | data[i + 2];
                var length = (data[i + 3] << 8) | data[i + 4];
                if (data[i] == 4 && length > 0)
                    mars = data[offset] == 1;
            }
            var options = new List<(byte Token, byte[] Value)>
            {
                (0, new byte[] { VersionMajor, VersionMinor, VersionBuild >> 8, VersionBuild & 0xFF, 0, 0 }),
                (1, new byte[] { 2 }), // ENCRYPT_NOT_SUP
                (2, new byte[] { 0 }), // INSTOPT: the instance matches
                (4, new byte[] { (byte)(mars ? 1 : 0) }),
            };
            var writer = new TdsWriter();
            var position = options.Count * 5 + 1;
            foreach (var (token, value) in options)
            {
                writer.Byte(token);
                writer.UInt16BigEndian(position);
                writer.UInt16BigEndian(value.Length);
                position += value.Length;
            }
            writer.Byte(0xFF);
            foreach (var (_, value) in options)
                writer.Bytes(value);
            channel.SendMessage(TdsMessage.Response, writer.ToArray());
            return mars;
        }

        /// <summary>Answers LOGIN7: opens the engine's session, or refuses the login and ends the connection.</summary>
        private bool Login(TdsChannel channel, byte[] data)
        {
            var reader = new TdsReader(data);
            string Field(int position)
            {
                reader.Position = position;
                var offset = reader.UInt16();
                var length = reader.UInt16();
                return length == 0 ? string.Empty : Encoding.Unicode.GetString(data, offset, length * 2);
            }
            reader.Position = 8;
            var packetSize = reader.Int32();
            var hostName = Field(36);
            var userName = Field(40);
            var password = DecodePassword(Field(44));
            var applicationName = Field(48);
            var language = Field(64);
            var database = Field(68);

            var response = new TdsResponse();
            try
            {
                _Session = _Engine.Login(userName, password, database, hostName, applicationName);
            }
            catch (LoginFailedException e)
            {
                return RefuseLogin(channel, response, e.Error);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"SqlServer: login of '{userName}' failed: {e}");
                // Unlike SQL Server, which tells the client only that the login failed for the
                // user and keeps the reason for its own error log, this reply puts the exception's
                // message into the text the client sees.
                return RefuseLogin(channel, response, new Message { Number = 18456, Class = 14, Text = $"Login failed for user '{userName}'. Reason: {e.Message}" });
            }
            _LoginDatabase = _ClientDatabase = _Session.Database;
            var oldPacketSize = PacketSize;
            PacketSize = packetSize <= 0 ? 4096 : Math.Max(512, Math.Min(32767, packetSize));
            response.EnvChangeDatabase(_Session.Database, "master");
            response.Info(5701, $"Changed database context to '{_Session.Database}'.", _ServerName);
            response.EnvChangeCollation(TdsTypes.DefaultCollation);
            response.EnvChangeText(2, "us_english", string.IsNullOrEmpty(language) ? string.Empty : language);
            response.Info(5703, "Changed language setting to us_english.", _ServerName);
            response.LoginAck("Microsoft SQL Server", VersionMajor, VersionMinor, VersionBuild);
            response.EnvChangeText(4, PacketSize.ToString(), oldPacketSize.ToString());
            response.Done(TdsResponse.TokenDone, TdsResponse.DoneFinal, 0, null);
            // The response still goes out in packets of the size the login was sent in.
            var negotiated = PacketSize;
            PacketSize = oldPacketSize;
            channel.SendMessage(TdsMessage.Response, response.Writer.ToArray());
            PacketSize = negotiated;
            return true;
        }

        private static bool RefuseLogin(TdsChannel channel, TdsResponse response, Message error)
        {
            response.Message(error, _ServerName);
            response.Done(TdsResponse.TokenDone, TdsResponse.DoneError, 0, null);
            channel.SendMessage(TdsMessage.Response, response.Writer.ToArray());
            return false;
        }

        /// <summary>The password of LOGIN7: each byte XORed with 0xA5 after its nibbles were swapped.</summary>
        public static string DecodePassword(string encoded)
        {
            var bytes = Encoding.Unicode.GetBytes(encoded);
            for (var i = 0; i < bytes.Length; i++)
            {
                var b = bytes[i] ^ 0xA5;
                bytes[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
            }
            return Encoding.Unicode.GetString(bytes);
        }

        /// <summary>Runs one request of a stream and sends its response; the requests of a connection run one at a time.</summary>
        public void Handle(TdsChannel channel, TdsMessage message)
        {
            byte[] reply;
            lock (_Lock)
            {
                var response = new TdsResponse();
                try
                {
                    Run(response, message);
                }
                catch (Exception e)
                {
                    // A request that could not be read or a result that could not be encoded: an error instead of it.
                    Console.Error.WriteLine($"SqlServer: request {message.Type} on connection {Spid}: {e}");
                    response = new TdsResponse();
                    response.Message(ErrorOf(e), _ServerName);
                    WriteStateChanges(response, false);
                    response.Done(TdsResponse.TokenDone, TdsResponse.DoneFinal, 0, null);
                }
                reply = response.Writer.ToArray();
            }
            channel.SendMessage(TdsMessage.Response, reply);
        }

        /// <summary>The response to one request, after the connection reset the client may ask for with it.</summary>
        private void Run(TdsResponse response, TdsMessage message)
        {
            if ((message.Status & (TdsMessage.StatusResetConnection | TdsMessage.StatusResetConnectionSkipTransaction)) != 0 && message.Type != TdsMessage.Attention)
                ResetConnection(response, (message.Status & TdsMessage.StatusResetConnectionSkipTransaction) != 0);
            switch (message.Type)
            {
                case TdsMessage.SqlBatch:
                    SqlBatch(response, message.Data);
                    break;
                case TdsMessage.Rpc:
                    Rpc(response, message.Data);
                    break;
                case TdsMessage.TransactionManager:
                    TransactionManager(response, message.Data);
                    break;
                case TdsMessage.Attention:
                    // Each request is answered whole before the next is read, so there is nothing left to stop.
                    response.Done(TdsResponse.TokenDone, TdsResponse.DoneAttention, 0, null);
                    break;
                default:
                    response.Message(new Message { Number = 50000, Text = $"The TDS request type {message.Type} is not supported." }, _ServerName);
                    response.Done(TdsResponse.TokenDone, TdsResponse.DoneFinal, 0, null);
                    break;
            }
        }

        /// <summary>Back to the state after the login, as a pooled connection is reused: its transaction rolled back, its database again.</summary>
        private void ResetConnection(TdsResponse response, bool keepTransaction)
        {
            try
            {
                // A reset here only rolls back the transaction (unless kept) and switches back to
                // the login database. SQL Server's connection reset also clears other session
                // state, such as SET options, temporary tables and open cursors, and none of that
                // is done here.
                if (!keepTransaction && _Session.InTransaction)
                    _Session.RollbackTransaction();
                if (!string.Equals(_Session.Database, _LoginDatabase, StringComparison.OrdinalIgnoreCase))
                    _Session.ExecuteBatch("USE [" + _LoginDatabase.Replace("]", "]]") + "]");
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"SqlServer: resetting connection {Spid}: {e.Message}");
            }
            // The client takes the reset connection to be in its login database, without the transaction unless kept.
            _ClientDatabase = _LoginDatabase;
            if (!keepTransaction)
                _Transaction = 0;
            response.EnvChangeResetConnection();
            WriteStateChanges(response, false);
        }

        /// <summary>Skips ALL_HEADERS (the transaction descriptor and request count; this server keeps its own).</summary>
        private static TdsReader SkipAllHeaders(byte[] data)
        {
            var reader = new TdsReader(data);
            if (data.Length >= 4)
            {
                var total = reader.Int32();
                if (total >= 4 && total <= data.Length)
                    reader.Position = total;
                else
                    reader.Position = 0;
            }
            return reader;
        }

        /// <summary>
        /// Every error from the engine goes out as number 50000, class 16, with the exception's
        /// text. SQL Server would give the number of the actual error, so clients that test error
        /// numbers see only 50000 here.
        /// </summary>
        private static Message ErrorOf(Exception e) => new Message { Number = 50000, Class = 16, Text = e.Message };

        private void SqlBatch(TdsResponse response, byte[] data)
        {
            var reader = SkipAllHeaders(data);
            var sql = reader.Unicode(reader.Remaining / 2);
            IList<BatchItem> items;
            try
            {
                items = _Session.ExecuteBatch(sql);
            }
            catch (Exception e)
            {
                items = new BatchItem[] { ErrorOf(e) };
            }
            WriteItems(response, items, TdsResponse.TokenDone, null);
            // Whether a transaction that ended in this batch is reported as rolled back (ENVCHANGE
            // 10) or committed (9) depends only on two things: the word ROLLBACK appearing
            // anywhere in the batch text, or an error in the response. SQL Server reports how the
            // transaction actually ended.
            WriteStateChanges(response, sql.IndexOf("ROLLBACK", StringComparison.OrdinalIgnoreCase) >= 0);
            FinishResponse(response, TdsResponse.TokenDone);
        }

        /// <summary>The DONE that ends a response: the last DONE loses its "more" bit, or a final one is added.</summary>
        private static void FinishResponse(TdsResponse response, byte token)
        {
            if (response.EndsWithDone && !response.ErrorPending)
                response.MarkLastDoneFinal();
            else
                response.Done(token, TdsResponse.DoneFinal, 0, null);
        }

        /// <summary>ENVCHANGE for a database or transaction the client does not know of yet.</summary>
        private void WriteStateChanges(TdsResponse response, bool rolledBack)
        {
            if (!string.Equals(_ClientDatabase, _Session.Database, StringComparison.Ordinal))
            {
                response.EnvChangeDatabase(_Session.Database, _ClientDatabase);
                response.Info(5701, $"Changed database context to '{_Session.Database}'.", _ServerName);
                _ClientDatabase = _Session.Database;
            }
            if (_Transaction == 0 && _Session.InTransaction)
            {
                // Transaction descriptors here are a counter per connection, starting at 1,
                // whereas SQL Server hands out its own 8-byte descriptors.
                _Transaction = ++_LastTransaction;
                response.EnvChangeTransaction(8, _Transaction);
            }
            else if (_Transaction != 0 && !_Session.InTransaction)
            {
                response.EnvChangeTransaction(rolledBack || response.HasError ? (byte)10 : (byte)9, _Transaction);
                _Transaction = 0;
            }
        }

        /// <summary>The tokens of what a batch or call returned, each statement closed by a DONE (or DONEINPROC) with "more".</summary>
        private static void WriteItems(TdsResponse response, IList<BatchItem> items, byte doneToken, IList<ParameterValue> parameters)
        {
            foreach (var item in items)
            {
                switch (item)
                {
                    case ResultSet resultSet when resultSet.Columns.Count == 0:
                        response.Done(doneToken, TdsResponse.DoneMore, 0, null);
                        break;
                    case ResultSet resultSet:
                        var rows = response.ResultSet(resultSet);
                        response.Done(doneToken, TdsResponse.DoneMore, TdsResponse.CommandSelect, rows);
                        break;
                    case RowCount rowCount:
                        response.Done(doneToken, TdsResponse.DoneMore, rowCount.Count.HasValue ? TdsResponse.CommandInsert : 0, rowCount.Count);
                        break;
                    case Message message:
                        response.Message(message, _ServerName);
                        break;
                    case ReturnStatus status:
                        response.ReturnStatus(status.Value);
                        break;
                    case OutputValue output:
                        var ordinal = parameters == null ? 0 : Math.Max(0, parameters.ToList().FindIndex(p => string.Equals(p.Name, output.Parameter.Name, StringComparison.OrdinalIgnoreCase)));
                        response.ReturnValue(ordinal, output.Parameter);
                        break;
                }
            }
        }

        private void Rpc(TdsResponse response, byte[] data)
        {
            var reader = SkipAllHeaders(data);
            while (!reader.AtEnd)
            {
                string name;
                var parameters = new List<ParameterValue>();
                IList<BatchItem> items = null;
                var parsed = false;
                try
                {
                    var nameLength = reader.UInt16();
                    if (nameLength == 0xFFFF)
                    {
                        var id = reader.UInt16();
                        name = id < _ProcedureNames.Length ? _ProcedureNames[id] : null;
                        if (name == null)
                            throw new NotSupportedException($"The procedure number {id} is not supported.");
                    }
                    else
                        name = reader.Unicode(nameLength);
                    reader.UInt16(); // option flags
                    while (!reader.AtEnd && reader.Peek() != 0xFF && reader.Peek() != 0xFE)
                    {
                        var parameterName = reader.BVarChar();
                        var status = reader.Byte();
                        var type = TdsTypes.ReadTypeInfo(reader);
                        var value = TdsTypes.ReadValue(reader, type);
                        parameters.Add(new ParameterValue
                        {
                            Name = string.IsNullOrEmpty(parameterName) ? null : parameterName,
                            Type = TdsTypes.ToColumnInfo(type, parameterName),
                            Value = value,
                            IsOutput = (status & 0x01) != 0,
                        });
                    }
                    parsed = true;
                    items = _Session.ExecuteRpc(name, parameters);
                }
                catch (Exception e)
                {
                    response.Message(ErrorOf(e), _ServerName);
                }
                if (items != null)
                {
                    WriteItems(response, items, TdsResponse.TokenDoneInProc, parameters);
                    if (!items.OfType<ReturnStatus>().Any())
                        response.ReturnStatus(response.HasError ? -6 : 0);
                }
                WriteStateChanges(response, false);
                var more = false;
                if (!reader.AtEnd && (reader.Peek() == 0xFF || reader.Peek() == 0xFE))
                {
                    reader.Byte();
                    more = !reader.AtEnd;
                }
                else if (!parsed)
                {
                    // The rest of the request could not be read.
                    reader.Position = data.Length;
                }
                response.Done(TdsResponse.TokenDoneProc, more ? TdsResponse.DoneMore : TdsResponse.DoneFinal, 0, null);
            }
        }

        private static IsolationLevel IsolationOf(byte level)
        {
            switch (level)
            {
                case 1:
                    return IsolationLevel.ReadUncommitted;
                case 2:
                    return IsolationLevel.ReadCommitted;
                case 3:
                    return IsolationLevel.RepeatableRead;
                case 4:
                    return IsolationLevel.Serializable;
                case 5:
                    return IsolationLevel.Snapshot;
                default:
                    return IsolationLevel.Unspecified;
            }
        }

        private static string Quote(string name) => "[" + name.Replace("]", "]]") + "]";

        /// <summary>Transaction manager requests: begin, commit, rollback (each perhaps beginning a new one) and save.</summary>
        private void TransactionManager(TdsResponse response, byte[] data)
        {
            var reader = SkipAllHeaders(data);
            try
            {
                var request = reader.UInt16();
                switch (request)
                {
                    case 5: // TM_BEGIN_XACT
                    {
                        var level = reader.Byte();
                        reader.BVarChar();
                        Begin(response, level);
                        break;
                    }
                    case 7: // TM_COMMIT_XACT
                    case 8: // TM_ROLLBACK_XACT
                    {
                        var name = reader.BVarChar();
                        if (request == 8 && !string.IsNullOrEmpty(name))
                        {
                            WriteItems(response, _Session.ExecuteBatch("ROLLBACK TRANSACTION " + Quote(name)), TdsResponse.TokenDone, null);
                            break;
                        }
                        if (request == 7)
                            _Session.CommitTransaction();
                        else
                            _Session.RollbackTransaction();
                        response.EnvChangeTransaction(request == 7 ? (byte)9 : (byte)10, _Transaction);
                        _Transaction = 0;
                        if (!reader.AtEnd && (reader.Byte() & 0x01) != 0)
                        {
                            var level = reader.Byte();
                            reader.BVarChar();
                            Begin(response, level);
                        }
                        break;
                    }
                    case 9: // TM_SAVE_XACT
                        WriteItems(response, _Session.ExecuteBatch("SAVE TRANSACTION " + Quote(reader.BVarChar())), TdsResponse.TokenDone, null);
                        break;
                    default:
                        throw new NotSupportedException($"The transaction manager request {request} is not supported (no distributed transactions).");
                }
            }
            catch (Exception e)
            {
                response.Message(ErrorOf(e), _ServerName);
            }
            WriteStateChanges(response, true);
            response.Done(TdsResponse.TokenDone, TdsResponse.DoneFinal, 0, null);
        }

        private void Begin(TdsResponse response, byte level)
        {
            _Session.BeginTransaction(IsolationOf(level));
            _Transaction = ++_LastTransaction;
            response.EnvChangeTransaction(8, _Transaction);
        }

        /// <summary>The connection itself as the stream, without MARS.</summary>
        private sealed class StreamChannel : TdsChannel
        {
            private readonly Stream _Stream;

            public StreamChannel(TdsConnection connection, Stream stream)
                : base(connection)
            {
                _Stream = stream;
            }

            protected override void SendPacket(byte[] packet)
            {
                _Stream.Write(packet, 0, packet.Length);
            }
        }
    }
}
