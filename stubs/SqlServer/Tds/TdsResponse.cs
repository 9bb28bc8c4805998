// Stand-in for SQL Server (see README): the tokens of a tabular response (packet type 4).
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServer.Tds
{
    /// <summary>A response message being built, token by token.</summary>
    public sealed class TdsResponse
    {
        public const int DoneFinal = 0x00, DoneMore = 0x01, DoneError = 0x02, DoneInTransaction = 0x04, DoneCount = 0x10, DoneAttention = 0x20;

        public const byte TokenDone = 0xFD, TokenDoneProc = 0xFE, TokenDoneInProc = 0xFF;

        /// <summary>CurCmd of a DONE after a SELECT: its count is not added to the rows affected.</summary>
        public const int CommandSelect = 0xC1;

        public const int CommandInsert = 0xC3;

        private int _LastDone = -1;

        public TdsWriter Writer { get; } = new TdsWriter();

        /// <summary>Whether an ERROR token was written since the last DONE token.</summary>
        public bool ErrorPending { get; private set; }

        public bool HasError { get; private set; }

        /// <summary>Whether the last token written is a DONE, DONEPROC or DONEINPROC.</summary>
        public bool EndsWithDone => _LastDone >= 0 && _LastDone + 13 == Writer.Length;

        private void EnvChange(byte type, Action<TdsWriter> values)
        {
            var body = new TdsWriter();
            body.Byte(type);
            values(body);
            Writer.Byte(0xE3);
            Writer.UInt16(body.Length);
            Writer.Bytes(body.ToArray());
        }

        public void EnvChangeText(byte type, string newValue, string oldValue) => EnvChange(type, w =>
        {
            w.BVarChar(newValue);
            w.BVarChar(oldValue);
        });

        public void EnvChangeDatabase(string newDatabase, string oldDatabase) => EnvChangeText(1, newDatabase, oldDatabase);

        public void EnvChangeCollation(byte[] collation) => EnvChange(7, w =>
        {
            w.BVarByte(collation);
            w.Byte(0);
        });

        /// <summary>ENVCHANGE 8 (begin), 9 (commit) or 10 (rollback) with the transaction descriptor.</summary>
        public void EnvChangeTransaction(byte type, long descriptor) => EnvChange(type, w =>
        {
            var bytes = BitConverter.GetBytes(descriptor);
            if (type == 8)
            {
                w.BVarByte(bytes);
                w.Byte(0);
            }
            else
            {
                w.Byte(0);
                w.BVarByte(bytes);
            }
        });

        /// <summary>ENVCHANGE 18: the connection was reset as the client asked.</summary>
        public void EnvChangeResetConnection() => EnvChange(18, w =>
        {
            w.Byte(0);
            w.Byte(0);
        });

        /// <summary>An ERROR (Class above 10) or INFO token.</summary>
        public void Message(Message message, string serverName)
        {
            var body = new TdsWriter();
            body.Int32(message.Number);
            body.Byte(message.State);
            body.Byte(message.Class);
            body.UsVarChar(message.Text);
            body.BVarChar(serverName);
            body.BVarChar(message.Procedure);
            body.Int32(message.LineNumber);
            Writer.Byte(message.IsError ? (byte)0xAA : (byte)0xAB);
            Writer.UInt16(body.Length);
            Writer.Bytes(body.ToArray());
            if (message.IsError)
            {
                ErrorPending = true;
                HasError = true;
            }
        }

        public void Info(int number, string text, string serverName) =>
            Message(new Message { Number = number, Class = 0, Text = text }, serverName);

        public void LoginAck(string programName, byte major, byte minor, int build)
        {
            var body = new TdsWriter();
            body.Byte(1); // SQL_TSQL
            body.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); // TDS 7.4
            body.BVarChar(programName);
            body.Byte(major);
            body.Byte(minor);
            body.Byte((byte)(build >> 8));
            body.Byte((byte)build);
            Writer.Byte(0xAD);
            Writer.UInt16(body.Length);
            Writer.Bytes(body.ToArray());
        }

        /// <summary>DONE, DONEPROC or DONEINPROC; the error bit is added when an error came since the last one.</summary>
        public void Done(byte token, int status, int command, long? count)
        {
            if (ErrorPending)
                status |= DoneError;
            if (count.HasValue)
                status |= DoneCount;
            _LastDone = Writer.Length;
            Writer.Byte(token);
            Writer.UInt16(status);
            Writer.UInt16(command);
            Writer.Int64(count ?? 0);
            ErrorPending = false;
        }

        /// <summary>Clears the "more" bit of the last DONE token, which closes the response.</summary>
        public void MarkLastDoneFinal()
        {
            var status = Writer.ReadUInt16At(_LastDone + 1);
            Writer.PatchUInt16(_LastDone + 1, status & ~DoneMore);
        }

        /// <summary>COLMETADATA and the ROW tokens of a result set; returns the row count.</summary>
        public int ResultSet(ResultSet resultSet)
        {
            var columns = resultSet.Columns.Select((c, i) => TdsTypes.Prepare(c, resultSet.Rows.Select(r => i < r.Length ? r[i] : null))).ToList();
            Writer.Byte(0x81);
            Writer.UInt16(columns.Count);
            foreach (var column in columns)
            {
                TdsTypes.WriteColumnType(Writer, column);
                Writer.BVarChar(column.Name);
            }
            foreach (var row in resultSet.Rows)
            {
                Writer.Byte(0xD1);
                for (var i = 0; i < columns.Count; i++)
                    TdsTypes.WriteValue(Writer, columns[i], i < row.Length ? row[i] : null);
            }
            return resultSet.Rows.Count;
        }

        public void ReturnStatus(int value)
        {
            Writer.Byte(0x79);
            Writer.Int32(value);
        }

        /// <summary>RETURNVALUE of an output parameter.</summary>
        public void ReturnValue(int ordinal, ParameterValue parameter)
        {
            var value = parameter.Value;
            var column = TdsTypes.Prepare(parameter.Type ?? new ColumnInfo { Type = System.Data.SqlDbType.NVarChar, Size = -1 }, new[] { value });
            column.Nullable = true;
            column.Identity = false;
            Writer.Byte(0xAC);
            Writer.UInt16(ordinal);
            Writer.BVarChar(parameter.Name);
            Writer.Byte(0x01); // output parameter
            TdsTypes.WriteColumnType(Writer, column);
            TdsTypes.WriteValue(Writer, column, value);
        }
    }
}
