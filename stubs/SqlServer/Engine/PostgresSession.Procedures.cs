// Stand-in for SQL Server (see README): EXEC, sp_executesql, the system procedures the clients call,
// stored procedures (kept as T-SQL and run by this engine), databases, logins, users and roles.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Npgsql;

namespace SqlServer.Engine
{
    internal sealed partial class PostgresSession
    {
        private sealed class Argument
        {
            public string Name;
            public object Value;
            public ColumnInfo Info;
            public bool IsOutput;
            public string OutputVariable;
        }

        private static string ProcedureBaseName(string name)
        {
            var parts = name.Split('.').Select(p => p.Trim().Trim('[', ']')).ToList();
            return parts[parts.Count - 1];
        }

        /// <summary>sp_executesql: the statement, the declarations of its parameters, then their values.</summary>
        private void ExecuteSql(IList<ParameterValue> parameters, Frame frame)
        {
            if (parameters.Count == 0)
            {
                throw new TSqlException(201, "Procedure or function 'sp_executesql' expects parameter '@statement', which was not supplied.");
            }

            string sql = Convert.ToString(parameters[0].Value, CultureInfo.InvariantCulture);
            var declarations = parameters.Count > 1 && parameters[1].Value is string text && text.Trim().Length > 0 ? ParseParameterDeclarations(text) : new List<ProcedureParameter>();
            var values = parameters.Skip(2).ToList();
            for (int i = 0; i < declarations.Count; i++)
            {
                var declaration = declarations[i];
                string name = declaration.VariableName.Value;
                TypeMap.ToPostgres(declaration.DataType, out var info);
                var supplied = values.FirstOrDefault(v => v.Name != null && v.Name.Trim().Equals(name, StringComparison.OrdinalIgnoreCase)) ?? (i < values.Count && values[i].Name == null ? values[i] : null);
                if (supplied?.Value is TableValue table)
                {
                    DeclareTableParameter(name, table, frame);
                    continue;
                }

                if (supplied == null && declaration.Value == null && declaration.Modifier != ParameterModifier.Output)
                {
                    throw new TSqlException(8178, $"The parameterized query '({parameters[1].Value})' expects the parameter '{name}', which was not supplied.");
                }

                frame.Variables[name] = new Variable { Info = info, Value = supplied != null ? Coerce(supplied.Value, info) : DBNull.Value };
            }

            RunBatch(sql, frame);
            foreach (var value in values.Where(v => v.IsOutput))
            {
                frame.Variables.TryGetValue(value.Name.Trim(), out var variable);
                _Items.Add(new OutputValue { Parameter = new ParameterValue { Name = value.Name, Type = value.Type, Value = variable?.Value ?? DBNull.Value, IsOutput = true } });
            }

            _Items.Add(new ReturnStatus { Value = 0 });
        }

        private static IList<ProcedureParameter> ParseParameterDeclarations(string declarations)
        {
            var fragment = NewParser().Parse(new StringReader("CREATE PROCEDURE p " + declarations + " AS RETURN"), out IList<ParseError> errors);
            if (errors.Count > 0)
            {
                throw new TSqlException(102, "Incorrect syntax in the parameter declarations: " + errors[0].Message, 15);
            }

            return ((CreateProcedureStatement)((TSqlScript)fragment).Batches[0].Statements[0]).Parameters;
        }

        /// <summary>EXEC of a procedure or of a string.</summary>
        private void Execute(ExecuteStatement execute)
        {
            var specification = execute.ExecuteSpecification;
            switch (specification.ExecutableEntity)
            {
                case ExecutableStringList strings:
                    string sql = string.Concat(strings.Strings.Select(s => Convert.ToString(EvaluateScalar(s, new ColumnInfo { Type = SqlDbType.NVarChar, Size = -1 }), CultureInfo.InvariantCulture)));
                    RunBatch(sql, new Frame { ProcedureName = _Frame.ProcedureName });
                    break;
                case ExecutableProcedureReference procedure:
                    // EXEC of a procedure named by a variable, which SQL Server runs, is refused
                    // here with error 40000.
                    if (procedure.ProcedureReference.ProcedureVariable != null || procedure.ProcedureReference.ProcedureReference == null)
                    {
                        throw new TSqlException(40000, "This server does not support EXEC of a procedure named by a variable.");
                    }

                    string name = string.Join(".", procedure.ProcedureReference.ProcedureReference.Name.Identifiers.Select(i => i.Value));
                    var arguments = procedure.Parameters.Select(p => new Argument
                    {
                        Name = p.Variable?.Name,
                        IsOutput = p.IsOutput,
                        OutputVariable = p.IsOutput && p.ParameterValue is VariableReference v ? v.Name : null,
                        Value = p.ParameterValue is DefaultLiteral ? null : EvaluateArgument(p.ParameterValue, out var info),
                        Info = p.ParameterValue is DefaultLiteral ? null : ArgumentInfo(p.ParameterValue)
                    }).ToList();
                    int status = CallProcedure(name, arguments, _Frame);
                    foreach (var argument in arguments.Where(a => a.OutputVariable != null))
                    {
                        if (_Frame.Variables.TryGetValue(argument.OutputVariable, out var variable))
                        {
                            variable.Value = Coerce(argument.Value, variable.Info);
                        }
                    }

                    if (specification.Variable != null && _Frame.Variables.TryGetValue(specification.Variable.Name, out var returnVariable))
                    {
                        returnVariable.Value = Coerce(status, returnVariable.Info);
                    }

                    break;
                default:
                    throw new TSqlException(40000, "This server does not support this form of EXEC.");
            }
        }

        private ColumnInfo ArgumentInfo(ScalarExpression expression)
        {
            if (expression is VariableReference variable && _Frame.Variables.TryGetValue(variable.Name, out var v))
            {
                return v.Info;
            }

            return null;
        }

        private object EvaluateArgument(ScalarExpression expression, out ColumnInfo info)
        {
            info = ArgumentInfo(expression);
            if (expression is VariableReference variable && _Frame.Variables.TryGetValue(variable.Name, out var v))
            {
                return v.Table != null ? new TableRef(v.Table) : v.Value;
            }

            switch (expression)
            {
                case StringLiteral text:
                    return text.Value;
                case IntegerLiteral integer:
                    return long.TryParse(integer.Value, out long number) && number >= int.MinValue && number <= int.MaxValue ? (object)(int)number : decimal.Parse(integer.Value, CultureInfo.InvariantCulture);
                case NullLiteral _:
                    return DBNull.Value;
                case ColumnReferenceExpression column when column.MultiPartIdentifier?.Count == 1:
                    return column.MultiPartIdentifier.Identifiers[0].Value;
                default:
                    return EvaluateScalar(expression, new ColumnInfo { Type = SqlDbType.NVarChar, Size = -1 });
            }
        }

        private sealed class TableRef
        {
            public TableRef(string table)
            {
                Table = table;
            }

            public string Table { get; }
        }

        /// <summary>Runs a system procedure or a stored procedure; returns its return status.</summary>
        private int CallProcedure(string fullName, List<Argument> arguments, Frame caller)
        {
            string name = ProcedureBaseName(fullName);
            object Arg(string parameter, int position)
            {
                var named = arguments.FirstOrDefault(a => a.Name != null && a.Name.Equals(parameter, StringComparison.OrdinalIgnoreCase));
                if (named != null)
                {
                    return named.Value is DBNull ? null : named.Value;
                }

                var positional = position < arguments.Count && arguments[position].Name == null ? arguments[position] : null;
                return positional?.Value is DBNull ? null : positional?.Value;
            }

            string Text(string parameter, int position) => Arg(parameter, position) is object o ? Convert.ToString(o, CultureInfo.InvariantCulture) : null;

            // Only the system procedures below are built in; any other name, such as sp_help,
            // falls through to the tsql.procedures lookup and gives error 2812 unless stored
            // there, whereas SQL Server provides its system procedures itself.
            switch (name.ToLowerInvariant())
            {
                case "sp_executesql":
                    var values = arguments.Select(a => new ParameterValue { Name = a.Name, Value = a.Value ?? DBNull.Value, Type = a.Info ?? TypeMap.InferColumn(a.Value), IsOutput = a.IsOutput }).ToList();
                    ExecuteSql(values, new Frame());
                    _Items.RemoveAt(_Items.Count - 1);
                    return 0;
                case "sp_addrolemember":
                    AddRoleMember(Text("@rolename", 0), Text("@membername", 1));
                    return 0;
                case "sp_droprolemember":
                    DropRoleMember(Text("@rolename", 0), Text("@membername", 1));
                    return 0;
                case "sp_grantdbaccess":
                    CreateUser(Text("@name_in_db", 1) ?? Text("@loginame", 0), Text("@loginame", 0), null);
                    return 0;
                case "sp_revokedbaccess":
                    DropUser(Text("@name_in_db", 0));
                    return 0;
                case "sp_addextendedproperty":
                case "sp_updateextendedproperty":
                case "sp_dropextendedproperty":
                    bool drop = name.Equals("sp_dropextendedproperty", StringComparison.OrdinalIgnoreCase);
                    int offset = drop ? 0 : 1;
                    ExtendedProperty(name.ToLowerInvariant(), Text("@name", 0), drop ? null : Text("@value", 1),
                                     Text("@level0type", 1 + offset), Text("@level0name", 2 + offset), Text("@level1type", 3 + offset), Text("@level1name", 4 + offset),
                                     Text("@level2type", 5 + offset), Text("@level2name", 6 + offset));
                    return 0;
                // sp_addsrvrolemember only checks that the caller is sysadmin and adds nobody to
                // any role, unlike SQL Server, which adds the login to the named fixed server
                // role.
                case "sp_addsrvrolemember":
                    RequireSysadmin();
                    return 0;
                case "sp_addlogin":
                    RequireSysadmin();
                    _Engine.CreateLogin(Text("@loginame", 0), Text("@passwd", 1), false, Text("@defdb", 2));
                    return 0;
                case "sp_droplogin":
                    RequireSysadmin();
                    _Engine.DropLogin(Text("@loginame", 0));
                    return 0;
            }

            // A stored procedure: its T-SQL is kept and run here.
            var procedureName = ParseName(fullName);
            var row = PostgresQueryEngine.Query(_Connection, "SELECT definition, name FROM tsql.procedures WHERE lower(schema_name) = lower(@s) AND lower(name) = lower(@n)", ("s", procedureName.Schema), ("n", procedureName.Name)).FirstOrDefault();
            if (row == null)
            {
                throw new TSqlException(2812, $"Could not find stored procedure '{fullName}'.");
            }

            var fragment = NewParser().Parse(new StringReader((string)row[0]), out IList<ParseError> errors);
            var body = (ProcedureStatementBody)((TSqlScript)fragment).Batches[0].Statements[0];
            var frame = new Frame { ProcedureName = (string)row[1] };
            for (int i = 0; i < body.Parameters.Count; i++)
            {
                var parameter = body.Parameters[i];
                string parameterName = parameter.VariableName.Value;
                TypeMap.ToPostgres(parameter.DataType, out var info);
                var argument = arguments.FirstOrDefault(a => a.Name != null && a.Name.Equals(parameterName, StringComparison.OrdinalIgnoreCase))
                               ?? (i < arguments.Count && arguments[i].Name == null ? arguments[i] : null);
                if (argument?.Value is TableRef tableRef)
                {
                    frame.Variables[parameterName] = new Variable { Table = tableRef.Table, Info = info };
                    continue;
                }

                if (argument?.Value is TableValue tableValue)
                {
                    DeclareTableParameter(parameterName, tableValue, frame);
                    continue;
                }

                object value;
                if (argument != null && argument.Value != null)
                {
                    value = Coerce(argument.Value, info);
                }
                else if (parameter.Value != null)
                {
                    var previous = _Frame;
                    _Frame = frame;
                    value = EvaluateScalar(parameter.Value, info);
                    _Frame = previous;
                }
                else if (argument == null)
                {
                    throw new TSqlException(201, $"Procedure or function '{frame.ProcedureName}' expects parameter '{parameterName}', which was not supplied.", 16, 4);
                }
                else
                {
                    value = DBNull.Value;
                }

                frame.Variables[parameterName] = new Variable { Info = info, Value = value };
            }

            var saved = _Frame;
            bool noCount = _NoCount;
            bool xactAbort = _XactAbort;
            _Frame = frame;
            try
            {
                RunStatements(body.StatementList?.Statements ?? new List<TSqlStatement>());
            }
            finally
            {
                // SET options made in a procedure last until it ends.
                _NoCount = noCount;
                _XactAbort = xactAbort;
                _Frame = saved;
                DropTemporaryTables(frame);
            }

            foreach (var parameter in body.Parameters.Where(p => p.Modifier == ParameterModifier.Output))
            {
                var argument = arguments.FirstOrDefault(a => a.Name != null && a.Name.Equals(parameter.VariableName.Value, StringComparison.OrdinalIgnoreCase))
                               ?? arguments.ElementAtOrDefault(body.Parameters.IndexOf(parameter));
                if (argument != null && argument.IsOutput)
                {
                    argument.Value = frame.Variables[parameter.VariableName.Value].Value;
                }
            }

            return frame.ReturnValue;
        }

        private static (string Schema, string Name) ParseName(string fullName)
        {
            var parts = fullName.Split('.').Select(p => p.Trim().Trim('[', ']')).ToList();
            return (parts.Count > 1 && parts[parts.Count - 2].Length > 0 ? parts[parts.Count - 2] : "dbo", parts[parts.Count - 1]);
        }

        private void StoreProcedure(ProcedureStatementBody procedure, bool create, bool alter)
        {
            var name = procedure.ProcedureReference.Name;
            string schema = Translator.SchemaOf(name);
            string text = string.Concat(Enumerable.Range(procedure.FirstTokenIndex, procedure.LastTokenIndex - procedure.FirstTokenIndex + 1).Select(i => procedure.ScriptTokenStream[i].Text));
            var exists = PostgresQueryEngine.Query(_Connection, "SELECT 1 FROM tsql.procedures WHERE lower(schema_name) = lower(@s) AND lower(name) = lower(@n)", ("s", schema), ("n", name.BaseIdentifier.Value)).Any();
            if (!PostgresQueryEngine.Query(_Connection, "SELECT 1 FROM pg_namespace WHERE nspname = @s", ("s", schema)).Any())
            {
                throw new TSqlException(2760, $"The specified schema name \"{schema}\" either does not exist or you do not have permission to use it.");
            }

            if (exists && !alter)
            {
                throw new TSqlException(2714, $"There is already an object named '{name.BaseIdentifier.Value}' in the database.");
            }

            if (!exists && !create)
            {
                throw new TSqlException(208, $"Invalid object name '{name.BaseIdentifier.Value}'.");
            }

            Run(new PgStatement
            {
                Sql = exists ? "UPDATE tsql.procedures SET definition = $1, modify_date = LOCALTIMESTAMP WHERE lower(schema_name) = lower($2) AND lower(name) = lower($3)"
                             : "INSERT INTO tsql.procedures (definition, schema_name, name) VALUES ($1, $2, $3)",
                Parameters = new List<NpgsqlParameter> { new NpgsqlParameter { Value = text }, new NpgsqlParameter { Value = schema }, new NpgsqlParameter { Value = name.BaseIdentifier.Value } }
            }, false);
            Done();
        }

        private void DropProcedures(DropProcedureStatement drop)
        {
            foreach (var name in drop.Objects)
            {
                var deleted = PostgresQueryEngine.Execute(_Connection, "DELETE FROM tsql.procedures WHERE lower(schema_name) = lower(@s) AND lower(name) = lower(@n)", ("s", Translator.SchemaOf(name)), ("n", name.BaseIdentifier.Value));
                if (deleted == 0 && !drop.IsIfExists)
                {
                    throw new TSqlException(3701, $"Cannot drop the procedure '{name.BaseIdentifier.Value}', because it does not exist or you do not have permission.", 11, 5);
                }
            }

            Done();
        }

        private void DropType(DropTypeStatement drop, Translator t)
        {
            string name = t.ObjectName(drop.Name);
            var kind = PostgresQueryEngine.Query(_Connection, "SELECT typtype::text FROM pg_type WHERE oid = to_regtype(@t)", ("t", name)).Select(r => (string)r[0]).FirstOrDefault();
            if (kind == null || kind == "c")
            {
                name = Translator.TableTypeName(drop.Name);
                kind = PostgresQueryEngine.Query(_Connection, "SELECT typtype::text FROM pg_type WHERE oid = to_regtype(@t)", ("t", name)).Select(r => (string)r[0]).FirstOrDefault();
            }

            if (kind == null)
            {
                if (drop.IsIfExists)
                {
                    Done();
                    return;
                }

                throw new TSqlException(218, $"Could not find the type '{drop.Name.BaseIdentifier.Value}' because it does not exist or you do not have permission.");
            }

            Execute(new PgStatement { Sql = (kind == "d" ? "DROP DOMAIN " : "DROP TYPE ") + name, IsDdl = true });
        }

        // ---------- extended properties ----------

        private void ExtendedProperty(string procedure, string name, string value, string level0Type, string level0Name, string level1Type, string level1Name, string level2Type, string level2Name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new TSqlException(15600, $"An invalid parameter or option was specified for procedure '{procedure}'.", 15);
            }

            int propertyClass = 0;
            object major = 0;
            object minor = 0;
            if (level0Type != null)
            {
                // Only SCHEMA is accepted as the level-0 type, where SQL Server also takes others
                // such as USER; the level-1 type is never read, so any name found in pg_class
                // passes, and a level-2 name is always looked up as a column whatever its type
                // says.
                if (!level0Type.Equals("SCHEMA", StringComparison.OrdinalIgnoreCase))
                {
                    throw new TSqlException(15600, $"An invalid parameter or option was specified for procedure '{procedure}'.", 15);
                }

                if (level1Type == null)
                {
                    propertyClass = 3;
                    major = PostgresQueryEngine.Query(_Connection, "SELECT oid::int FROM pg_namespace WHERE lower(nspname) = lower(@s)", ("s", level0Name)).Select(r => r[0]).FirstOrDefault();
                }
                else
                {
                    propertyClass = 1;
                    major = PostgresQueryEngine.Query(_Connection, "SELECT c.oid::int FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace WHERE lower(n.nspname) = lower(@s) AND lower(c.relname) = lower(@t)",
                                                      ("s", level0Name), ("t", level1Name)).Select(r => r[0]).FirstOrDefault();
                    if (major != null && level2Type != null)
                    {
                        minor = PostgresQueryEngine.Query(_Connection, "SELECT attnum::int FROM pg_attribute WHERE attrelid = @o::oid AND lower(attname) = lower(@c)", ("o", (long)(int)major), ("c", level2Name)).Select(r => r[0]).FirstOrDefault();
                    }
                }

                if (major == null || minor == null)
                {
                    throw new TSqlException(15135, $"Object is invalid. Extended properties are not permitted on '{level0Name}{(level1Name != null ? "." + level1Name : string.Empty)}{(level2Name != null ? "." + level2Name : string.Empty)}', or the object does not exist.");
                }
            }

            var parameters = new List<NpgsqlParameter>
            {
                new NpgsqlParameter { Value = propertyClass }, new NpgsqlParameter { Value = (int)major }, new NpgsqlParameter { Value = (int)minor }, new NpgsqlParameter { Value = name },
                new NpgsqlParameter { NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Text, Value = (object)value ?? DBNull.Value }
            };
            bool exists = PostgresQueryEngine.Query(_Connection, "SELECT 1 FROM tsql.extended_properties WHERE class = @c AND major_id = @a AND minor_id = @b AND lower(name) = lower(@n)",
                                                    ("c", propertyClass), ("a", (int)major), ("b", (int)minor), ("n", name)).Any();
            switch (procedure)
            {
                case "sp_addextendedproperty":
                    if (exists)
                    {
                        throw new TSqlException(15233, $"Property cannot be added. Property '{name}' already exists for '{(level0Name == null ? "object specified" : level0Name)}'.");
                    }

                    Run(new PgStatement { Sql = "INSERT INTO tsql.extended_properties (class, major_id, minor_id, name, value) VALUES ($1, $2, $3, $4, $5)", Parameters = parameters }, false);
                    break;
                case "sp_updateextendedproperty":
                case "sp_dropextendedproperty":
                    if (!exists)
                    {
                        throw new TSqlException(15217, $"Property cannot be updated or deleted. Property '{name}' does not exist for '{(level0Name == null ? "object specified" : level0Name)}'.");
                    }

                    Run(new PgStatement
                    {
                        Sql = procedure == "sp_dropextendedproperty"
                            ? "DELETE FROM tsql.extended_properties WHERE class = $1 AND major_id = $2 AND minor_id = $3 AND lower(name) = lower($4) AND $5::text IS NULL"
                            : "UPDATE tsql.extended_properties SET value = $5 WHERE class = $1 AND major_id = $2 AND minor_id = $3 AND lower(name) = lower($4)",
                        Parameters = parameters
                    }, false);
                    break;
            }
        }

        // ---------- databases ----------

        private void RequireSysadmin()
        {
            if (!IsSysadmin)
            {
                throw new TSqlException(15247, "User does not have permission to perform this action.");
            }
        }

        private void CreateDatabase(CreateDatabaseStatement create)
        {
            RequireSysadmin();
            if (_TranCount > 0)
            {
                throw new TSqlException(226, "CREATE DATABASE statement not allowed within multi-statement transaction.");
            }

            // FOR ATTACH, which SQL Server supports, is refused with 5120; file specifications and
            // a COLLATE clause are not read at all, whereas SQL Server applies them.
            if (create.AttachMode != AttachMode.None)
            {
                throw new TSqlException(5120, $"Unable to open the physical file for database \"{create.DatabaseName.Value}\": this server cannot attach database files.");
            }

            _Engine.CreateDatabase(create.DatabaseName.Value, _Login.Sid);
            Done();
        }

        private void DropDatabase(DropDatabaseStatement drop)
        {
            RequireSysadmin();
            if (_TranCount > 0)
            {
                throw new TSqlException(574, "DROP DATABASE statement cannot be used inside a user transaction.");
            }

            foreach (var database in drop.Databases)
            {
                string name = database.Value;
                if (name.Equals(Database, StringComparison.OrdinalIgnoreCase))
                {
                    throw new TSqlException(3702, $"Cannot drop database \"{name}\" because it is currently in use.");
                }

                if (drop.IsIfExists && _Engine.ResolveDatabase(name) == null)
                {
                    continue;
                }

                _Engine.DropDatabase(name);
            }

            Done();
        }

        private void AlterDatabase(AlterDatabaseSetStatement alter)
        {
            string requested = alter.UseCurrent ? Database : alter.DatabaseName.Value;
            string database = _Engine.ResolveDatabase(requested)
                              ?? throw new TSqlException(5011, $"User does not have permission to alter database '{requested}', the database does not exist, or the database is not in a state that allows access checks.", 14, 5);
            // Only sysadmin may alter a database here; in SQL Server ALTER permission on the
            // database, held for instance by its owner, is enough.
            if (!IsSysadmin)
            {
                throw new TSqlException(5011, $"User does not have permission to alter database '{requested}', the database does not exist, or the database is not in a state that allows access checks.", 14, 5);
            }

            bool immediate = alter.Termination != null && alter.Termination.ImmediateRollback;
            foreach (var option in alter.Options)
            {
                switch (option)
                {
                    case RecoveryDatabaseOption recovery:
                        _Engine.SetDatabaseOption(database, "recovery_model", recovery.Value.ToString().ToUpperInvariant().Replace("BULKLOGGED", "BULK_LOGGED"), false, _Connection.ProcessID);
                        break;
                    case OnOffDatabaseOption onOff when onOff.OptionKind == DatabaseOptionKind.AllowSnapshotIsolation:
                        _Engine.SetDatabaseOption(database, "snapshot_isolation", onOff.OptionState == OptionState.On, false, _Connection.ProcessID);
                        break;
                    case OnOffDatabaseOption onOff when onOff.OptionKind == DatabaseOptionKind.ReadCommittedSnapshot:
                        _Engine.SetDatabaseOption(database, "read_committed_snapshot", onOff.OptionState == OptionState.On, false, _Connection.ProcessID);
                        break;
                    case LiteralDatabaseOption literal when literal.OptionKind == DatabaseOptionKind.CompatibilityLevel:
                        short level = short.Parse(literal.Value.Value, CultureInfo.InvariantCulture);
                        // Every level from 100 to 160 passes, so 105 is stored, although SQL
                        // Server accepts only the multiples of ten that the message lists.
                        if (level < 100 || level > 160)
                        {
                            throw new TSqlException(15048, "Valid values of the database compatibility level are 100, 110, 120, 130, 140, 150 or 160.");
                        }

                        _Engine.SetDatabaseOption(database, "compatibility_level", level, false, _Connection.ProcessID);
                        break;
                    case DatabaseOption plain when plain.OptionKind == DatabaseOptionKind.SingleUser || plain.OptionKind == DatabaseOptionKind.MultiUser || plain.OptionKind == DatabaseOptionKind.RestrictedUser:
                        string access = plain.OptionKind == DatabaseOptionKind.SingleUser ? "SINGLE_USER" : plain.OptionKind == DatabaseOptionKind.MultiUser ? "MULTI_USER" : "RESTRICTED_USER";
                        _Engine.SetDatabaseOption(database, "user_access", access, immediate && access != "MULTI_USER", _Connection.ProcessID);
                        break;
                    default:
                        _Engine.SetDatabaseOption(database, null, null, false, _Connection.ProcessID);
                        break;
                }
            }

            Done();
        }

        private void Use(string name)
        {
            string database = _Engine.ResolveDatabase(name) ?? throw new TSqlException(911, $"Database '{name}' does not exist. Make sure that the name is entered correctly.", 16, 1);
            if (database == Database)
            {
                return;
            }

            // Access is decided only by a principal row with the login's sid; SQL Server also
            // admits a login through an enabled guest user in the database.
            if (!IsSysadmin && database != PostgresQueryEngine.MasterDatabase)
            {
                using (var connection = _Engine.Open(database))
                {
                    if (!PostgresQueryEngine.Query(connection, "SELECT 1 FROM tsql.principals WHERE sid = @sid", ("sid", _Login.Sid)).Any())
                    {
                        throw new TSqlException(916, $"The server principal \"{_Login.Name}\" is not able to access the database \"{name}\" under the current security context.", 14, 1);
                    }
                }
            }

            // USE inside an open transaction fails here with 40000, whereas SQL Server lets a
            // transaction change database.
            if (_TranCount > 0)
            {
                throw new TSqlException(40000, "This server cannot change the database inside a transaction.");
            }

            var connection2 = _Engine.Open(database);
            _Connection.Dispose();
            _Connection = connection2;
            _IdentityColumns.Clear();
            Database = database;
            _Items.Add(new Message { Number = 5701, Class = 0, State = 2, Text = $"Changed database context to '{database}'." });
        }

        // ---------- logins, users and roles ----------

        private void CreateLogin(CreateLoginStatement create)
        {
            RequireSysadmin();
            switch (create.Source)
            {
                case PasswordCreateLoginSource password:
                    // Of the password login options only DEFAULT_DATABASE is read;
                    // DEFAULT_LANGUAGE, CHECK_POLICY, CHECK_EXPIRATION and MUST_CHANGE are
                    // accepted and dropped, while SQL Server applies them.
                    string defaultDatabase = password.Options.OfType<IdentifierPrincipalOption>().FirstOrDefault(o => o.OptionKind == PrincipalOptionKind.DefaultDatabase)?.Identifier.Value;
                    _Engine.CreateLogin(create.Name.Value, password.Password.Value, false, defaultDatabase);
                    break;
                case WindowsCreateLoginSource _:
                    _Engine.CreateLogin(create.Name.Value, null, true, null);
                    break;
                // Logins from a certificate, an asymmetric key or an external provider, all
                // accepted by SQL Server, are refused here.
                default:
                    throw new TSqlException(40000, "This server supports only logins with a password or from Windows.");
            }

            Done();
        }

        private void AlterLogin(AlterLoginOptionsStatement alter)
        {
            RequireSysadmin();
            // Only password changes are applied; other options such as DEFAULT_DATABASE or
            // CHECK_POLICY are accepted and ignored, while SQL Server applies them.
            foreach (var option in alter.Options.OfType<PasswordAlterPrincipalOption>())
            {
                _Engine.AlterLoginPassword(alter.Name.Value, option.Password.Value);
            }

            Done();
        }

        private void CreateUser(CreateUserStatement create)
        {
            string login = create.UserLoginOption?.UserLoginOptionType == UserLoginOptionType.WithoutLogin ? null : create.UserLoginOption?.Identifier?.Value ?? create.Name.Value;
            string schema = create.UserOptions.OfType<IdentifierPrincipalOption>().FirstOrDefault(o => o.OptionKind == PrincipalOptionKind.DefaultSchema)?.Identifier.Value;
            CreateUser(create.Name.Value, login, schema, create.UserLoginOption?.UserLoginOptionType == UserLoginOptionType.WithoutLogin);
            Done();
        }

        private void CreateUser(string name, string loginName, string schema, bool withoutLogin = false)
        {
            // Creating a user needs sysadmin here, as do roles and role memberships below; in SQL
            // Server permission on the database, held for instance by members of db_owner, is
            // enough.
            RequireSysadmin();
            byte[] sid = null;
            string type = "S";
            if (!withoutLogin)
            {
                var login = _Engine.FindLogin(loginName) ?? throw new TSqlException(15007, $"'{loginName}' is not a valid login or you do not have permission.");
                sid = login.Sid;
                type = login.Type;
                if (PostgresQueryEngine.Query(_Connection, "SELECT 1 FROM tsql.principals WHERE sid = @sid", ("sid", sid)).Any())
                {
                    throw new TSqlException(15063, "The login already has an account under a different user name.");
                }
            }

            if (PostgresQueryEngine.Query(_Connection, "SELECT 1 FROM tsql.principals WHERE lower(name) = lower(@n)", ("n", name)).Any())
            {
                throw new TSqlException(15023, $"User, group, or role '{name}' already exists in the current database.");
            }

            Run(new PgStatement
            {
                Sql = "INSERT INTO tsql.principals (principal_id, name, type, type_desc, sid, login_name, default_schema_name) VALUES (nextval('tsql.principal_seq'), $1, $2, $3, $4, $5, $6)",
                Parameters = new List<NpgsqlParameter>
                {
                    new NpgsqlParameter { Value = name }, new NpgsqlParameter { Value = type }, new NpgsqlParameter { Value = type == "U" ? "WINDOWS_USER" : "SQL_USER" },
                    new NpgsqlParameter { NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Bytea, Value = (object)sid ?? DBNull.Value },
                    new NpgsqlParameter { NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Text, Value = (object)loginName ?? DBNull.Value },
                    new NpgsqlParameter { NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Text, Value = schema ?? "dbo" }
                }
            }, false);
        }

        private void DropUser(DropUserStatement drop)
        {
            DropUser(drop.Name.Value, drop.IsIfExists);
            Done();
        }

        private void DropUser(string name, bool ifExists = false)
        {
            RequireSysadmin();
            var id = PrincipalId(name, "S", "U");
            if (id == null)
            {
                if (ifExists)
                {
                    return;
                }

                throw new TSqlException(15151, $"Cannot drop the user '{name}', because it does not exist or you do not have permission.");
            }

            // SQL Server refuses to drop a user that owns a schema or other securables; here the
            // principal row and its role memberships are deleted with no such check.
            PostgresQueryEngine.Execute(_Connection, "DELETE FROM tsql.role_members WHERE member_principal_id = @id; DELETE FROM tsql.principals WHERE principal_id = @id", ("id", id.Value));
        }

        private int? PrincipalId(string name, params string[] types)
        {
            return PostgresQueryEngine.Query(_Connection, "SELECT principal_id FROM tsql.principals WHERE lower(name) = lower(@n) AND type = ANY(@t)", ("n", name ?? string.Empty), ("t", types))
                .Select(r => (int?)r[0]).FirstOrDefault();
        }

        private void CreateRole(string name)
        {
            RequireSysadmin();
            if (PrincipalId(name, "S", "U", "R") != null)
            {
                throw new TSqlException(15023, $"User, group, or role '{name}' already exists in the current database.");
            }

            PostgresQueryEngine.Execute(_Connection, "INSERT INTO tsql.principals (principal_id, name, type, type_desc) VALUES (nextval('tsql.principal_seq'), @n, 'R', 'DATABASE_ROLE')", ("n", name));
            Done();
        }

        private void AlterRole(AlterRoleStatement alter)
        {
            switch (alter.Action)
            {
                case AddMemberAlterRoleAction add:
                    AddRoleMember(alter.Name.Value, add.Member.Value);
                    break;
                case DropMemberAlterRoleAction dropMember:
                    DropRoleMember(alter.Name.Value, dropMember.Member.Value);
                    break;
                default:
                    // ALTER ROLE ... WITH NAME, which SQL Server uses to rename a role, is refused
                    // here.
                    throw new TSqlException(40000, "This server supports only ALTER ROLE ... ADD MEMBER and DROP MEMBER.");
            }

            Done();
        }

        private void AddRoleMember(string role, string member)
        {
            RequireSysadmin();
            var roleId = PrincipalId(role, "R") ?? throw new TSqlException(15151, $"Cannot alter the role '{role}', because it does not exist or you do not have permission.");
            var memberId = PrincipalId(member, "S", "U", "R") ?? throw new TSqlException(15151, $"Cannot add the principal '{member}', because it does not exist or you do not have permission.");
            PostgresQueryEngine.Execute(_Connection, "INSERT INTO tsql.role_members VALUES (@r, @m) ON CONFLICT DO NOTHING", ("r", roleId), ("m", memberId));
        }

        private void DropRoleMember(string role, string member)
        {
            RequireSysadmin();
            var roleId = PrincipalId(role, "R") ?? throw new TSqlException(15151, $"Cannot alter the role '{role}', because it does not exist or you do not have permission.");
            var memberId = PrincipalId(member, "S", "U", "R") ?? throw new TSqlException(15151, $"Cannot drop the principal '{member}', because it does not exist or you do not have permission.");
            PostgresQueryEngine.Execute(_Connection, "DELETE FROM tsql.role_members WHERE role_principal_id = @r AND member_principal_id = @m", ("r", roleId), ("m", memberId));
        }

        /// <summary>GRANT, DENY and REVOKE: the principals must exist; permissions are not enforced by this server.</summary>
        private void CheckPrincipals(IList<SecurityPrincipal> principals)
        {
            foreach (var principal in principals.Where(p => p.PrincipalType == PrincipalType.Identifier))
            {
                if (PrincipalId(principal.Identifier.Value, "S", "U", "R") == null)
                {
                    throw new TSqlException(15151, $"Cannot find the user '{principal.Identifier.Value}', because it does not exist or you do not have permission.");
                }
            }

            Done();
        }
    }
}
