// Stand-in for SQL Server (see README): the contract between the TDS endpoint (Tds/) and the
// engine that runs T-SQL on PostgreSQL (Engine/).
using System;
using System.Collections.Generic;
using System.Data;

namespace SqlServer
{
    /// <summary>A column of a result set or of a table-valued parameter, in SQL Server's terms.</summary>
    public sealed class ColumnInfo
    {
        public string Name { get; set; }

        public SqlDbType Type { get; set; }

        /// <summary>The maximum length in bytes for the binary and character types (-1 for max); 0 otherwise.</summary>
        public int Size { get; set; }

        public byte Precision { get; set; }

        public byte Scale { get; set; }

        public bool Nullable { get; set; } = true;

        public bool Identity { get; set; }
    }

    /// <summary>A parameter of an RPC call, as the client sent it. A null value is <see cref="DBNull.Value"/>.</summary>
    public sealed class ParameterValue
    {
        /// <summary>The name with its @, or null for a positional parameter.</summary>
        public string Name { get; set; }

        public ColumnInfo Type { get; set; }

        /// <summary>string, byte[], int, long, short, byte, bool, decimal, double, float, DateTime, DateTimeOffset, TimeSpan, Guid, DBNull.Value, or a <see cref="TableValue"/>.</summary>
        public object Value { get; set; }

        public bool IsOutput { get; set; }
    }

    /// <summary>The rows of a table-valued parameter (SqlDbType.Structured).</summary>
    public sealed class TableValue
    {
        /// <summary>The type name the client gave, e.g. "DataReplication.Artefact".</summary>
        public string TypeName { get; set; }

        public IList<ColumnInfo> Columns { get; } = new List<ColumnInfo>();

        public IList<object[]> Rows { get; } = new List<object[]>();
    }

    /// <summary>One thing a batch or call returns to the client, in order.</summary>
    public abstract class BatchItem
    {
    }

    /// <summary>A result set; the client gets its rows, then a DONE with their count.</summary>
    public sealed class ResultSet : BatchItem
    {
        public IList<ColumnInfo> Columns { get; } = new List<ColumnInfo>();

        public IList<object[]> Rows { get; } = new List<object[]>();
    }

    /// <summary>A statement that returned no rows: DONE with the number of rows it changed, or none.</summary>
    public sealed class RowCount : BatchItem
    {
        public RowCount(int? count)
        {
            Count = count;
        }

        public int? Count { get; }
    }

    /// <summary>An error (Class 11 and above) or an informational message, as SQL Server reports it.</summary>
    public sealed class Message : BatchItem
    {
        public int Number { get; set; }

        public byte State { get; set; } = 1;

        /// <summary>The severity: 0 to 10 is a message, 11 and above an error; 16 is the usual error.</summary>
        public byte Class { get; set; } = 16;

        public string Text { get; set; }

        public string Procedure { get; set; } = string.Empty;

        public int LineNumber { get; set; } = 1;

        public bool IsError => Class > 10;
    }

    /// <summary>The value of an output parameter after an RPC call.</summary>
    public sealed class OutputValue : BatchItem
    {
        public ParameterValue Parameter { get; set; }
    }

    /// <summary>The return status of a stored procedure called by RPC.</summary>
    public sealed class ReturnStatus : BatchItem
    {
        public int Value { get; set; }
    }

    /// <summary>Thrown by <see cref="IQueryEngine.Login"/> when the login is refused: the client gets the message and the connection ends.</summary>
    public sealed class LoginFailedException : Exception
    {
        public LoginFailedException(Message message)
            : base(message.Text)
        {
            Error = message;
        }

        public Message Error { get; }
    }

    /// <summary>Runs the T-SQL of the clients. One instance serves the whole server.</summary>
    public interface IQueryEngine
    {
        /// <summary>Checks a SQL Server login (LOGIN7) and opens its session; an empty database means the login's default.</summary>
        ISession Login(string userName, string password, string database, string hostName, string applicationName);
    }

    /// <summary>
    /// The state of one connection: its current database, its transaction and its temporary objects.
    /// Calls are made one at a time (the TDS side serialises the MARS sessions of a connection), and
    /// each returns its items fully read, so the next call may run at once.
    /// </summary>
    public interface ISession : IDisposable
    {
        /// <summary>The current database, which the client learns from ENVCHANGE after each change.</summary>
        string Database { get; }

        /// <summary>Whether a transaction is open (BEGIN TRANSACTION in a batch or a transaction manager request).</summary>
        bool InTransaction { get; }

        IList<BatchItem> ExecuteBatch(string sql);

        /// <summary>An RPC call: sp_executesql (first parameter the statement, second the parameter declarations) or a named procedure.</summary>
        IList<BatchItem> ExecuteRpc(string procedureName, IList<ParameterValue> parameters);

        void BeginTransaction(IsolationLevel isolationLevel);

        void CommitTransaction();

        void RollbackTransaction();
    }
}
