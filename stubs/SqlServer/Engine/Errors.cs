// Stand-in for SQL Server (see README): errors in SQL Server's numbers and wording.
using System;
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServer.Engine
{
    /// <summary>An error as SQL Server reports it.</summary>
    internal sealed class TSqlException : Exception
    {
        public TSqlException(int number, string message, byte severity = 16, byte state = 1)
            : base(message)
        {
            Number = number;
            Severity = severity;
            State = state;
        }

        public int Number { get; }

        public byte Severity { get; }

        public byte State { get; }

        /// <summary>Whether the error ends the transaction, as a deadlock does.</summary>
        public bool AbortsTransaction { get; set; }

        public Message ToMessage(int line)
        {
            return new Message { Number = Number, Class = Severity, State = State, Text = Message, LineNumber = line };
        }
    }

    /// <summary>Turns PostgreSQL errors into the SQL Server errors the clients check.</summary>
    internal static class ErrorMap
    {
        public static TSqlException FromPostgres(PostgresException ex, string database, Func<string, string, bool> isConstraint, string statementKind, int processId = 0)
        {
            string table = ex.TableName == null ? null : (ex.SchemaName ?? "dbo") + "." + ex.TableName;
            switch (ex.SqlState)
            {
                case PostgresErrorCodes.UniqueViolation:
                    string key = KeyValue(ex.Detail);
                    if (ex.ConstraintName != null && isConstraint(ex.SchemaName, ex.ConstraintName))
                    {
                        // The stub decides on PRIMARY KEY only from the constraint name, by a PK
                        // prefix or a _pkey suffix. SQL Server reports the constraint's real kind,
                        // so a primary key named any other way is shown here as UNIQUE KEY.
                        bool primary = ex.ConstraintName.StartsWith("PK", StringComparison.OrdinalIgnoreCase) || ex.ConstraintName.EndsWith("_pkey", StringComparison.Ordinal);
                        return new TSqlException(2627, $"Violation of {(primary ? "PRIMARY KEY" : "UNIQUE KEY")} constraint '{ex.ConstraintName}'. Cannot insert duplicate key in object '{table}'. The duplicate key value is ({key}).", 14);
                    }

                    return new TSqlException(2601, $"Cannot insert duplicate key row in object '{table}' with unique index '{ex.ConstraintName}'. The duplicate key value is ({key}).", 14);
                case PostgresErrorCodes.ForeignKeyViolation:
                    return statementKind == "DELETE" || (ex.Detail ?? string.Empty).Contains("is still referenced")
                        ? new TSqlException(547, $"The {statementKind} statement conflicted with the REFERENCE constraint \"{ex.ConstraintName}\". The conflict occurred in database \"{database}\", table \"{table}\".")
                        : new TSqlException(547, $"The {statementKind} statement conflicted with the FOREIGN KEY constraint \"{ex.ConstraintName}\". The conflict occurred in database \"{database}\", table \"{ReferencedTable(ex.Detail) ?? table}\".");
                case PostgresErrorCodes.CheckViolation:
                    return new TSqlException(547, $"The {statementKind} statement conflicted with the CHECK constraint \"{ex.ConstraintName}\". The conflict occurred in database \"{database}\", table \"{table}\".");
                case PostgresErrorCodes.NotNullViolation:
                    return new TSqlException(515, $"Cannot insert the value NULL into column '{ex.ColumnName}', table '{database}.{table}'; column does not allow nulls. {statementKind} fails.", 16, 2);
                case PostgresErrorCodes.UndefinedTable:
                    return new TSqlException(208, $"Invalid object name '{QuotedName(ex.MessageText)}'.");
                case PostgresErrorCodes.UndefinedColumn:
                    return new TSqlException(207, $"Invalid column name '{QuotedName(ex.MessageText)}'.");
                case PostgresErrorCodes.DuplicateTable:
                case PostgresErrorCodes.DuplicateObject:
                case PostgresErrorCodes.DuplicateSchema:
                case PostgresErrorCodes.DuplicateFunction:
                    return new TSqlException(2714, $"There is already an object named '{QuotedName(ex.MessageText)}' in the database.");
                case PostgresErrorCodes.DeadlockDetected:
                case PostgresErrorCodes.SerializationFailure:
                    return new TSqlException(1205, $"Transaction (Process ID {processId}) was deadlocked on lock resources with another process and has been chosen as the deadlock victim. Rerun the transaction.", 13, 51) { AbortsTransaction = true };
                case PostgresErrorCodes.StringDataRightTruncation:
                    return new TSqlException(8152, "String or binary data would be truncated.", 16, 14);
                case PostgresErrorCodes.InvalidTextRepresentation:
                case PostgresErrorCodes.InvalidDatetimeFormat:
                    // SQL Server's message names the value and the target type. Here PostgreSQL's
                    // own message text follows the prefix instead.
                    return new TSqlException(245, "Conversion failed: " + ex.MessageText);
                case PostgresErrorCodes.NumericValueOutOfRange:
                    // SQL Server names the target data type at the end of this message, but the
                    // stub leaves it out.
                    return new TSqlException(8115, "Arithmetic overflow error converting expression to data type.");
                case PostgresErrorCodes.DivisionByZero:
                    return new TSqlException(8134, "Divide by zero error encountered.");
                case PostgresErrorCodes.InvalidCatalogName:
                    return new TSqlException(911, $"Database '{QuotedName(ex.MessageText)}' does not exist. Make sure that the name is entered correctly.");
                case PostgresErrorCodes.ObjectInUse:
                    return new TSqlException(3702, $"Cannot drop database \"{QuotedName(ex.MessageText)}\" because it is currently in use.");
                case PostgresErrorCodes.UndefinedFunction:
                    return new TSqlException(195, $"'{QuotedName(ex.MessageText)}' is not a recognized built-in function name.", 15, 10);
                case PostgresErrorCodes.SyntaxError:
                    // SQL Server says where the syntax fails ("Incorrect syntax near ..."), but
                    // here PostgreSQL's message is appended instead.
                    return new TSqlException(102, "Incorrect syntax: " + ex.MessageText, 15);
                case PostgresErrorCodes.QueryCanceled:
                    return new TSqlException(3980, "The request failed to run because the batch is aborted, this can be caused by abort signal sent from client, or another request is running in the same session, which makes the session busy.");
                default:
                    // Any PostgreSQL error not mapped above becomes number 50000 with PostgreSQL's
                    // wording, where SQL Server would report its own specific number and text.
                    return new TSqlException(50000, ex.MessageText);
            }
        }

        private static string KeyValue(string detail)
        {
            var match = Regex.Match(detail ?? string.Empty, @"\)=\((.*)\) already exists");
            return match.Success ? match.Groups[1].Value : string.Empty;
        }

        private static string ReferencedTable(string detail)
        {
            var match = Regex.Match(detail ?? string.Empty, "is not present in table \"([^\"]+)\"");
            return match.Success ? match.Groups[1].Value : null;
        }

        /// <summary>The first quoted name of a PostgreSQL message, e.g. relation "dbo.X" does not exist.</summary>
        private static string QuotedName(string text)
        {
            var match = Regex.Match(text ?? string.Empty, "\"([^\"]+)\"");
            return match.Success ? match.Groups[1].Value : text;
        }
    }
}
