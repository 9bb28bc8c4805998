// Stand-in for SQL Server (see README): running statements on PostgreSQL with T-SQL's statement-level
// errors (a savepoint before each statement in a transaction), transactions and table variables.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Npgsql;

namespace SqlServer.Engine
{
    internal sealed partial class PostgresSession
    {
        private void ExecuteAll(IEnumerable<PgStatement> statements)
        {
            var list = statements.ToList();
            if (list.Count > 1 && _TranCount == 0)
            {
                // The parts of one T-SQL statement succeed or fail together.
                PostgresQueryEngine.Execute(_Connection, "BEGIN");
                try
                {
                    _TranCount = 1;
                    foreach (var statement in list)
                    {
                        Run(statement, false);
                    }

                    _TranCount = 0;
                    PostgresQueryEngine.Execute(_Connection, "COMMIT");
                }
                catch
                {
                    _TranCount = 0;
                    _SavepointActive = false;
                    if (_Connection.State == ConnectionState.Open)
                    {
                        PostgresQueryEngine.Execute(_Connection, "ROLLBACK");
                    }

                    throw;
                }

                _SavepointActive = false;
                Done();
                return;
            }

            foreach (var statement in list)
            {
                Execute(statement);
            }
        }

        /// <summary>Runs a statement and hands its rows or its count to the client.</summary>
        private void Execute(PgStatement statement)
        {
            var result = Run(statement, false);
            if (result != null)
            {
                _Items.Add(result);
            }
            else if (statement.Kind != null)
            {
                _Items.Add(new RowCount(_NoCount ? (int?)null : _RowCount));
            }
            else
            {
                _Items.Add(new RowCount(null));
            }
        }

        /// <summary>
        /// Runs one PostgreSQL statement. In a transaction a savepoint is set first, so a failing
        /// statement is undone alone and the transaction goes on, as in SQL Server.
        /// Returns the rows when the statement returns them to the client (or <paramref name="forValue"/>).
        /// </summary>
        private ResultSet Run(PgStatement statement, bool forValue)
        {
            if (statement.Sql == null)
            {
                return null;
            }

            FillServerViews();
            if (_TranCount > 0)
            {
                PostgresQueryEngine.Execute(_Connection, (_SavepointActive ? "RELEASE SAVEPOINT " + StatementSavepoint + "; " : string.Empty) + "SAVEPOINT " + StatementSavepoint);
                _SavepointActive = true;
            }

            try
            {
                using (var command = new NpgsqlCommand(statement.Sql, _Connection))
                {
                    foreach (var parameter in statement.Parameters)
                    {
                        command.Parameters.Add(parameter);
                    }

                    ResultSet result = null;
                    int affected;
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.FieldCount > 0)
                        {
                            result = new ResultSet();
                            int identityOrdinal = statement.IdentityColumn != null ? reader.FieldCount - 1 : -1;
                            int visible = identityOrdinal >= 0 ? reader.FieldCount - 1 : reader.FieldCount;
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                string name = statement.ResultNames != null && statement.ResultNames.Count == visible && i < visible ? statement.ResultNames[i] : reader.GetName(i);
                                result.Columns.Add(TypeMap.FromPostgres(name == "?column?" ? string.Empty : name, reader.GetDataTypeName(i)));
                            }

                            while (reader.Read())
                            {
                                var row = new object[reader.FieldCount];
                                for (int i = 0; i < reader.FieldCount; i++)
                                {
                                    row[i] = TypeMap.ReadValue(reader, i, result.Columns[i]);
                                }

                                result.Rows.Add(row);
                            }

                            if (identityOrdinal >= 0)
                            {
                                if (result.Rows.Count > 0)
                                {
                                    _Identity = Convert.ToDecimal(result.Rows[result.Rows.Count - 1][identityOrdinal], CultureInfo.InvariantCulture);
                                }

                                result.Columns.RemoveAt(identityOrdinal);
                                foreach (var row in result.Rows.ToList())
                                {
                                    result.Rows[result.Rows.IndexOf(row)] = row.Take(identityOrdinal).ToArray();
                                }
                            }

                            TypeMap.FixDecimalScale(result);
                        }

                        while (reader.NextResult())
                        {
                        }

                        affected = reader.RecordsAffected;
                    }

                    _RowCount = statement.Kind != null ? Math.Max(affected, 0) : result?.Rows.Count ?? 0;
                    if (statement.IsDdl)
                    {
                        _IdentityColumns.Clear();
                    }

                    _LastError = 0;
                    return statement.ReturnsRows || forValue ? result : null;
                }
            }
            catch (PostgresException ex)
            {
                var error = ErrorMap.FromPostgres(ex, Database, IsConstraint, statement.Kind ?? "INSERT", SessionId);
                UndoStatement(error);
                throw error;
            }
            catch (NpgsqlException ex) when (_Connection.State != ConnectionState.Open)
            {
                _TranCount = 0;
                _SavepointActive = false;
                throw new TSqlException(596, "Cannot continue the execution because the session is in the kill state. " + ex.Message, 21);
            }
        }

        internal bool IsAlive()
        {
            if (_Connection.State != ConnectionState.Open)
            {
                return false;
            }

            try
            {
                using (var command = new NpgsqlCommand(";", _Connection))
                {
                    command.ExecuteNonQuery();
                }

                return true;
            }
            catch (NpgsqlException)
            {
                return false;
            }
        }

        private void UndoStatement(TSqlException error)
        {
            if (_TranCount == 0 || _Connection.State != ConnectionState.Open)
            {
                return;
            }

            if (error.AbortsTransaction)
            {
                Rollback();
                return;
            }

            PostgresQueryEngine.Execute(_Connection, "ROLLBACK TO SAVEPOINT " + StatementSavepoint);
        }

        private bool IsConstraint(string schema, string name)
        {
            try
            {
                UndoStatement(new TSqlException(0, string.Empty));
                return PostgresQueryEngine.Query(_Connection, "SELECT 1 FROM pg_constraint WHERE conname = @n AND contype IN ('p', 'u')", ("n", name)).Any();
            }
            catch (NpgsqlException)
            {
                return name.StartsWith("PK", StringComparison.OrdinalIgnoreCase) || name.StartsWith("UQ", StringComparison.OrdinalIgnoreCase);
            }
        }

        // ---------- transactions ----------

        private void Begin()
        {
            if (_TranCount == 0)
            {
                string level;
                switch (_IsolationLevel)
                {
                    // Snapshot becomes PostgreSQL REPEATABLE READ without looking at the
                    // database's snapshot isolation setting, while SQL Server refuses SNAPSHOT
                    // unless ALLOW_SNAPSHOT_ISOLATION is on for the database.
                    case System.Data.IsolationLevel.Serializable:
                        level = "SERIALIZABLE";
                        break;
                    case System.Data.IsolationLevel.RepeatableRead:
                    case System.Data.IsolationLevel.Snapshot:
                        level = "REPEATABLE READ";
                        break;
                    // READ UNCOMMITTED also lands here, so the dirty reads that SQL Server allows
                    // at that level never happen in this stub.
                    default:
                        level = "READ COMMITTED";
                        break;
                }

                PostgresQueryEngine.Execute(_Connection, "BEGIN ISOLATION LEVEL " + level);
                _SavepointActive = false;
                _Savepoints.Clear();
            }

            _TranCount++;
        }

        private void Commit()
        {
            _TranCount--;
            if (_TranCount == 0)
            {
                try
                {
                    PostgresQueryEngine.Execute(_Connection, "COMMIT");
                }
                catch (PostgresException ex)
                {
                    throw ErrorMap.FromPostgres(ex, Database, (s, n) => false, "COMMIT");
                }
                finally
                {
                    _SavepointActive = false;
                }
            }
        }

        private void Rollback()
        {
            _TranCount = 0;
            _SavepointActive = false;
            _Savepoints.Clear();
            if (_Connection.State == ConnectionState.Open)
            {
                PostgresQueryEngine.Execute(_Connection, "ROLLBACK");
            }
        }

        // ---------- table variables and table-valued parameters ----------

        private void DeclareTable(string name, TableDefinition definition)
        {
            // A table variable here is a temporary table created inside whatever transaction is
            // open, so a ROLLBACK undoes its rows and even its creation, whereas in SQL Server a
            // table variable keeps its rows through a rollback.
            string table = "@" + name.TrimStart('@') + "_" + (++_TableCounter).ToString(CultureInfo.InvariantCulture);
            var t = NewTranslator(new List<NpgsqlParameter>());
            foreach (var statement in t.Table("CREATE TEMP TABLE " + Translator.QuoteName(table), Translator.QuoteName(table), definition))
            {
                Run(statement, false);
            }

            _Frame.Variables[name] = new Variable { Table = table, Info = new ColumnInfo { Type = SqlDbType.Structured } };
            _Frame.TemporaryTables.Add(table);
        }

        /// <summary>A table-valued parameter becomes a temporary table with the columns of its table type.</summary>
        private void DeclareTableParameter(string name, TableValue value, Frame frame)
        {
            // The same holds for a table-valued parameter: its temporary table and rows take part
            // in the open transaction and go away with a rollback.
            string table = "@" + name.TrimStart('@') + "_" + (++_TableCounter).ToString(CultureInfo.InvariantCulture);
            var parts = (value.TypeName ?? string.Empty).Split('.').Select(p => p.Trim('[', ']', '"')).Where(p => p.Length > 0).ToList();
            string typeName = parts.Count == 0 ? null : Translator.QuoteName(parts.Count > 1 ? parts[parts.Count - 2] : "dbo") + "." + Translator.QuoteName(parts[parts.Count - 1] + Translator.TableTypeSuffix);
            var typeColumns = typeName == null ? new List<object[]>() : PostgresQueryEngine.Query(_Connection,
                "SELECT a.attname::text, format_type(a.atttypid, a.atttypmod) FROM pg_type t JOIN pg_attribute a ON a.attrelid = t.typrelid WHERE t.oid = to_regtype(@t) AND a.attnum > 0 AND NOT a.attisdropped ORDER BY a.attnum",
                ("t", typeName));
            if (typeColumns.Count == 0)
            {
                throw new TSqlException(2715, $"Column, parameter, or variable {name}. : Cannot find data type {value.TypeName}.");
            }

            if (value.Columns.Count > 0 && value.Columns.Count != typeColumns.Count)
            {
                throw new TSqlException(8047, $"The incoming tabular data stream (TDS) remote procedure call (RPC) protocol stream is incorrect. Table-valued parameter {name} ({value.TypeName}) has {value.Columns.Count} columns, its type {typeColumns.Count}.");
            }

            PostgresQueryEngine.Execute(_Connection, "CREATE TEMP TABLE " + Translator.QuoteName(table) + " (" + string.Join(", ", typeColumns.Select(c => Translator.QuoteName((string)c[0]) + " " + c[1])) + ")");
            frame.TemporaryTables.Add(table);
            frame.Variables[name] = new Variable { Table = table, Info = new ColumnInfo { Type = SqlDbType.Structured } };
            const int chunk = 500;
            for (int offset = 0; offset < value.Rows.Count; offset += chunk)
            {
                var rows = value.Rows.Skip(offset).Take(chunk).ToList();
                using (var command = new NpgsqlCommand { Connection = _Connection })
                {
                    var values = new List<string>();
                    foreach (var row in rows)
                    {
                        var cells = new List<string>();
                        for (int i = 0; i < typeColumns.Count; i++)
                        {
                            var info = i < value.Columns.Count ? value.Columns[i] : TypeMap.InferColumn(row[i]);
                            command.Parameters.Add(TypeMap.ToParameter(info, i < row.Length ? row[i] : DBNull.Value));
                            cells.Add("$" + command.Parameters.Count.ToString(CultureInfo.InvariantCulture) + "::" + typeColumns[i][1]);
                        }

                        values.Add("(" + string.Join(", ", cells) + ")");
                    }

                    command.CommandText = "INSERT INTO " + Translator.QuoteName(table) + " VALUES " + string.Join(", ", values);
                    command.ExecuteNonQuery();
                }
            }
        }

        private void DropTemporaryTables(Frame frame)
        {
            if (frame.TemporaryTables.Count == 0 || _Connection.State != ConnectionState.Open)
            {
                return;
            }

            try
            {
                if (_TranCount > 0)
                {
                    PostgresQueryEngine.Execute(_Connection, (_SavepointActive ? "RELEASE SAVEPOINT " + StatementSavepoint + "; " : string.Empty) + "SAVEPOINT " + StatementSavepoint);
                    _SavepointActive = true;
                }

                PostgresQueryEngine.Execute(_Connection, "DROP TABLE IF EXISTS " + string.Join(", ", frame.TemporaryTables.Select(t => "pg_temp." + Translator.QuoteName(t))));
            }
            catch (PostgresException)
            {
                if (_TranCount > 0)
                {
                    PostgresQueryEngine.Execute(_Connection, "ROLLBACK TO SAVEPOINT " + StatementSavepoint);
                }
            }

            frame.TemporaryTables.Clear();
        }

        // ---------- server-wide system views ----------

        /// <summary>Server-wide views (logins, databases) live in master; a temporary table gets their rows before the statement runs.</summary>
        public string MaterializeServerView(string name)
        {
            if (!_PendingServerViews.Contains(name))
            {
                _PendingServerViews.Add(name);
            }

            return "pg_temp." + Translator.QuoteName("#sys." + name);
        }

        private void FillServerViews()
        {
            if (_PendingServerViews.Count == 0)
            {
                return;
            }

            var names = _PendingServerViews.ToList();
            _PendingServerViews.Clear();
            foreach (var name in names)
            {
                string columns;
                List<object[]> rows;
                switch (name)
                {
                    case "databases":
                        columns = "name text, database_id int, source_database_id int, owner_sid bytea, create_date timestamp(3), compatibility_level smallint, collation_name text, user_access smallint, user_access_desc text, " +
                                  "is_read_only boolean, state smallint, state_desc text, snapshot_isolation_state smallint, snapshot_isolation_state_desc text, is_read_committed_snapshot_on boolean, recovery_model smallint, recovery_model_desc text, " +
                                  "is_auto_close_on boolean, is_auto_shrink_on boolean, is_auto_create_stats_on boolean, is_auto_update_stats_on boolean";
                        // Every database reports collation SQL_Latin1_General_CP1_CI_AS, state
                        // ONLINE, not read-only and fixed auto-close, auto-shrink and statistics
                        // flags, whereas SQL Server reports each database's own values.
                        rows = _Engine.DatabaseRows().Select(d => new object[]
                        {
                            d[0], d[1], null, d[7], d[8], d[2], "SQL_Latin1_General_CP1_CI_AS", (short)((string)d[6] == "SINGLE_USER" ? 1 : (string)d[6] == "RESTRICTED_USER" ? 2 : 0), d[6],
                            false, (short)0, "ONLINE", (short)((bool)d[4] ? 1 : 0), (bool)d[4] ? "ON" : "OFF", d[5], (short)((string)d[3] == "FULL" ? 1 : (string)d[3] == "BULK_LOGGED" ? 2 : 3), d[3],
                            false, false, true, true
                        }).ToList();
                        break;
                    case "sysdatabases":
                        columns = "name text, dbid smallint, sid bytea, mode smallint, status int, status2 int, crdate timestamp(3), reserved timestamp(3), category int, cmptlevel smallint, filename text, version smallint";
                        // status, status2, category and version are fixed numbers, and filename is
                        // only the database name plus .mdf, whereas SQL Server gives the full path
                        // of the primary data file.
                        rows = _Engine.DatabaseRows().Select(d => new object[] { d[0], (short)(int)d[1], d[7], (short)0, 65536, 1627389952, d[8], d[8], 0, d[2], d[0] + ".mdf", (short)852 }).ToList();
                        break;
                    case "server_principals":
                    case "sql_logins":
                        columns = "name text, principal_id int, sid bytea, type text, type_desc text, is_disabled boolean, create_date timestamp(3), modify_date timestamp(3), default_database_name text, default_language_name text, " +
                                  "credential_id int, owning_principal_id int, is_fixed_role boolean, is_policy_checked boolean, is_expiration_checked boolean";
                        // create_date and modify_date are the time of each read, not when the
                        // login was made or changed as in SQL Server, and default_language_name is
                        // always us_english; for sql_logins the columns are those of
                        // server_principals, without the password_hash column that SQL Server's
                        // sys.sql_logins has.
                        rows = _Engine.AllLogins().Where(l => name == "server_principals" || l.Type == "S").Select(l => new object[]
                        {
                            l.Name, l.PrincipalId, l.Sid, l.Type, l.Type == "S" ? "SQL_LOGIN" : "WINDOWS_LOGIN", l.IsDisabled, DateTime.Now, DateTime.Now, l.DefaultDatabase, "us_english", null, null, false, false, false
                        }).ToList();
                        if (name == "server_principals")
                        {
                            // Only the public and sysadmin server roles are listed; SQL Server
                            // also lists its other fixed server roles, such as serveradmin and
                            // securityadmin.
                            rows.Add(new object[] { "public", 2, new byte[] { 2 }, "R", "SERVER_ROLE", false, DateTime.Now, DateTime.Now, null, null, null, 1, false, null, null });
                            rows.Add(new object[] { "sysadmin", 3, new byte[] { 3 }, "R", "SERVER_ROLE", false, DateTime.Now, DateTime.Now, null, null, null, 1, true, null, null });
                        }

                        break;
                    case "syslogins":
                        columns = "sid bytea, status smallint, createdate timestamp(3), updatedate timestamp(3), name text, dbname text, password text, language text, denylogin int, hasaccess int, isntname int, isntgroup int, isntuser int, sysadmin int, loginname text";
                        // password is always null, and createdate and updatedate are the time of
                        // the read, not the login's own dates as in SQL Server.
                        rows = _Engine.AllLogins().Select(l => new object[]
                        {
                            l.Sid, (short)9, DateTime.Now, DateTime.Now, l.Name, l.DefaultDatabase, null, "us_english", l.IsDisabled ? 1 : 0, 1, l.Type == "U" ? 1 : 0, 0, l.Type == "U" ? 1 : 0, l.IsSysadmin ? 1 : 0, l.Name
                        }).ToList();
                        break;
                    default:
                        columns = "role_principal_id int, member_principal_id int";
                        rows = _Engine.AllLogins().Where(l => l.IsSysadmin).Select(l => new object[] { 3, l.PrincipalId }).ToList();
                        break;
                }

                string table = "pg_temp." + Translator.QuoteName("#sys." + name);
                PostgresQueryEngine.Execute(_Connection, "CREATE TEMP TABLE IF NOT EXISTS " + Translator.QuoteName("#sys." + name) + " (" + columns + "); DELETE FROM " + table);
                foreach (var row in rows)
                {
                    using (var command = new NpgsqlCommand("INSERT INTO " + table + " VALUES (" + string.Join(", ", row.Select((v, i) => "$" + (i + 1).ToString(CultureInfo.InvariantCulture))) + ")", _Connection))
                    {
                        foreach (var value in row)
                        {
                            command.Parameters.Add(new NpgsqlParameter { Value = value ?? DBNull.Value });
                        }

                        command.ExecuteNonQuery();
                    }
                }
            }
        }
    }
}
