// Stand-in for SQL Server (see README): one client session. T-SQL control flow (IF, WHILE, variables,
// TRY/CATCH, procedures) runs here; each statement that touches data runs on PostgreSQL.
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
    internal sealed partial class PostgresSession : ISession
    {
        private const string StatementSavepoint = "tsql_statement";

        private readonly PostgresQueryEngine _Engine;
        private readonly PostgresQueryEngine.LoginRecord _Login;
        private readonly Dictionary<string, string> _IdentityColumns = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly List<string> _PendingServerViews = new List<string>();
        private NpgsqlConnection _Connection;
        private int _TranCount;
        private bool _SavepointActive;
        private System.Data.IsolationLevel _IsolationLevel = System.Data.IsolationLevel.ReadCommitted;
        private int _RowCount;
        private decimal? _Identity;
        private int _LastError;
        private TSqlException _CurrentError;
        private bool _NoCount;
        private bool _XactAbort;
        private int _TableCounter;
        private List<BatchItem> _Items;

        public PostgresSession(PostgresQueryEngine engine, PostgresQueryEngine.LoginRecord login, string database, string hostName, string applicationName)
        {
            _Engine = engine;
            _Login = login;
            Database = database;
            HostName = hostName;
            ApplicationName = applicationName;
            SessionId = engine.NextSessionId();
            _Connection = engine.Open(database);
        }

        public string Database { get; private set; }

        public bool InTransaction => _TranCount > 0;

        public string HostName { get; }

        public string ApplicationName { get; }

        public int SessionId { get; }

        public string LoginName => _Login.Name;

        public byte[] LoginSid => _Login.Sid;

        public bool IsSysadmin => _Login.IsSysadmin;

        public string UserName
        {
            get
            {
                if (IsSysadmin)
                {
                    return "dbo";
                }

                var row = PostgresQueryEngine.Query(_Connection, "SELECT name FROM tsql.principals WHERE sid = @sid", ("sid", _Login.Sid)).FirstOrDefault();
                return row?[0] as string ?? "guest";
            }
        }

        /// <summary>The variables of a batch or procedure call.</summary>
        private sealed class Frame
        {
            public readonly Dictionary<string, Variable> Variables = new Dictionary<string, Variable>(StringComparer.OrdinalIgnoreCase);
            public readonly List<string> TemporaryTables = new List<string>();
            public int ReturnValue;
            public string ProcedureName = string.Empty;
        }

        private sealed class Variable
        {
            public ColumnInfo Info;
            public object Value = DBNull.Value;
            public string Table;
        }

        private enum Flow
        {
            Next,
            Return,
            Break,
            Continue
        }

        private Frame _Frame;

        // ---------- ISession ----------

        public IList<BatchItem> ExecuteBatch(string sql)
        {
            _Items = new List<BatchItem>();
            var frame = new Frame();
            try
            {
                EnsureConnection();
                RunBatch(sql, frame);
            }
            catch (TSqlException ex)
            {
                Fail(ex);
            }
            catch (PostgresException ex)
            {
                Fail(ErrorMap.FromPostgres(ex, Database, (schema, name) => false, "INSERT", SessionId));
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                Fail(new TSqlException(50000, ex.Message, 16));
            }
            finally
            {
                try
                {
                    DropTemporaryTables(frame);
                }
                catch (NpgsqlException)
                {
                    // The connection is gone; its temporary tables went with it.
                }
            }

            return _Items;
        }

        public IList<BatchItem> ExecuteRpc(string procedureName, IList<ParameterValue> parameters)
        {
            _Items = new List<BatchItem>();
            var frame = new Frame();
            try
            {
                EnsureConnection();
                string name = ProcedureBaseName(procedureName);
                if (name.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
                {
                    ExecuteSql(parameters, frame);
                }
                else
                {
                    var arguments = parameters.Select(p => new Argument { Name = p.Name?.Trim(), Value = p.Value, Info = p.Type, IsOutput = p.IsOutput }).ToList();
                    int status = CallProcedure(procedureName, arguments, frame);
                    foreach (var parameter in parameters.Where(p => p.IsOutput))
                    {
                        var argument = arguments.First(a => ReferenceEquals(a.Name, parameter.Name?.Trim()) || a.Name == parameter.Name?.Trim());
                        _Items.Add(new OutputValue { Parameter = new ParameterValue { Name = parameter.Name, Type = parameter.Type, Value = argument.Value ?? DBNull.Value, IsOutput = true } });
                    }

                    _Items.Add(new ReturnStatus { Value = status });
                }
            }
            catch (TSqlException ex)
            {
                Fail(ex);
            }
            catch (PostgresException ex)
            {
                Fail(ErrorMap.FromPostgres(ex, Database, (schema, name) => false, "INSERT", SessionId));
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                Fail(new TSqlException(50000, ex.Message, 16));
            }
            finally
            {
                try
                {
                    DropTemporaryTables(frame);
                }
                catch (NpgsqlException)
                {
                    // The connection is gone; its temporary tables went with it.
                }
            }

            return _Items;
        }

        public void BeginTransaction(System.Data.IsolationLevel isolationLevel)
        {
            EnsureConnection();
            _IsolationLevel = isolationLevel == System.Data.IsolationLevel.Unspecified ? _IsolationLevel : isolationLevel;
            Begin();
        }

        public void CommitTransaction()
        {
            if (_TranCount == 0)
            {
                throw new InvalidOperationException("The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
            }

            _TranCount = 1;
            Commit();
        }

        public void RollbackTransaction()
        {
            if (_TranCount > 0)
            {
                Rollback();
            }
        }

        public void Dispose()
        {
            try
            {
                if (_TranCount > 0 && _Connection.State == ConnectionState.Open)
                {
                    Rollback();
                }
            }
            catch (Exception)
            {
                // The connection is closed below whatever state it is in.
            }

            _Connection.Dispose();
        }

        private void EnsureConnection()
        {
            // A connection the server ended (e.g. by ALTER DATABASE ... SET SINGLE_USER WITH ROLLBACK
            // IMMEDIATE from another session) is replaced, so the session goes on as in SQL Server's pool.
            if (_Connection.State != ConnectionState.Open || (_TranCount == 0 && !IsAlive()))
            {
                _Connection.Dispose();
                _TranCount = 0;
                _SavepointActive = false;
                _IdentityColumns.Clear();
                try
                {
                    _Connection = _Engine.Open(Database);
                }
                catch (PostgresException ex)
                {
                    throw new TSqlException(4060, $"Cannot open database \"{Database}\" requested by the login. The login failed. ({ex.MessageText})", 11);
                }
            }
        }

        /// <summary>Reports an error that ends the batch; a deadlock or XACT_ABORT also ends the transaction.</summary>
        private void Fail(TSqlException ex)
        {
            // Every error that reaches here ends the whole batch. SQL Server ends only the failing
            // statement for many errors, such as a constraint violation, and then runs the rest of
            // the batch unless XACT_ABORT is on.
            _LastError = ex.Number;
            _Items.Add(ex.ToMessage(1));
            if ((ex.AbortsTransaction || _XactAbort) && _TranCount > 0)
            {
                Rollback();
            }
        }

        // ---------- batches and statements ----------

        private static TSqlParser NewParser()
        {
            return new TSql160Parser(true);
        }

        private void RunBatch(string sql, Frame frame)
        {
            var fragment = NewParser().Parse(new StringReader(sql), out IList<ParseError> errors);
            if (errors.Count > 0)
            {
                var error = errors[0];
                // Every parse error is reported as number 102. SQL Server also uses other numbers,
                // such as 156 for a keyword in the wrong place.
                throw new TSqlException(102, error.Message.StartsWith("Incorrect syntax", StringComparison.Ordinal) ? error.Message : "Incorrect syntax: " + error.Message, 15);
            }

            var previous = _Frame;
            _Frame = frame;
            try
            {
                foreach (var batch in ((TSqlScript)fragment).Batches)
                {
                    if (RunStatements(batch.Statements) == Flow.Return)
                    {
                        break;
                    }
                }
            }
            finally
            {
                _Frame = previous;
            }
        }

        private Flow RunStatements(IEnumerable<TSqlStatement> statements)
        {
            foreach (var statement in statements)
            {
                var flow = Run(statement);
                if (flow != Flow.Next)
                {
                    return flow;
                }
            }

            return Flow.Next;
        }

        private Translator NewTranslator(List<NpgsqlParameter> parameters)
        {
            return new Translator(this, parameters);
        }

        private Flow Run(TSqlStatement statement)
        {
            var parameters = new List<NpgsqlParameter>();
            var t = NewTranslator(parameters);
            switch (statement)
            {
                case SelectStatement select:
                    if (select.QueryExpression is QuerySpecification spec && spec.SelectElements.Any(e => e is SelectSetVariable))
                    {
                        SelectIntoVariables(select, spec);
                    }
                    else
                    {
                        Execute(t.Select(select));
                    }

                    break;
                case InsertStatement insert:
                    Execute(t.Insert(insert));
                    break;
                case UpdateStatement update:
                    Execute(t.Update(update));
                    break;
                case DeleteStatement delete:
                    Execute(t.Delete(delete));
                    break;
                case CreateTableStatement createTable:
                    ExecuteAll(t.CreateTable(createTable));
                    break;
                case AlterTableAddTableElementStatement alterAdd:
                    ExecuteAll(t.AlterTableAdd(alterAdd));
                    break;
                case AlterTableDropTableElementStatement alterDrop:
                    Execute(t.AlterTableDrop(alterDrop));
                    break;
                case AlterTableAlterColumnStatement alterColumn:
                    Execute(t.AlterColumn(alterColumn));
                    break;
                // These ALTER TABLE forms report completion and change nothing. In SQL Server they
                // take effect, for example enabling or disabling a constraint check.
                case AlterTableConstraintModificationStatement _:
                case AlterTableSetStatement _:
                case AlterTableRebuildStatement _:
                    Done();
                    break;
                case CreateIndexStatement createIndex:
                    Execute(t.CreateIndex(createIndex));
                    break;
                case DropIndexStatement dropIndex:
                    Execute(t.DropIndex(dropIndex));
                    break;
                case AlterIndexStatement alterIndex:
                    Execute(t.AlterIndex(alterIndex));
                    break;
                case DropTableStatement dropTable:
                    Execute(t.DropObjects("TABLE", dropTable));
                    break;
                case DropViewStatement dropView:
                    Execute(t.DropObjects("VIEW", dropView));
                    break;
                case CreateOrAlterViewStatement createOrAlterView:
                    Execute(t.CreateView(createOrAlterView, true));
                    break;
                case AlterViewStatement alterView:
                    Execute(t.CreateView(alterView, true));
                    break;
                case CreateViewStatement createView:
                    Execute(t.CreateView(createView, false));
                    break;
                case CreateSchemaStatement createSchema:
                    Execute(new PgStatement { Sql = "CREATE SCHEMA " + Translator.QuoteName(createSchema.Name.Value), IsDdl = true });
                    if (createSchema.StatementList != null)
                    {
                        RunStatements(createSchema.StatementList.Statements);
                    }

                    break;
                case DropSchemaStatement dropSchema:
                    Execute(new PgStatement { Sql = "DROP SCHEMA " + (dropSchema.IsIfExists ? "IF EXISTS " : string.Empty) + Translator.QuoteName(dropSchema.Schema.BaseIdentifier.Value), IsDdl = true });
                    break;
                case CreateTypeTableStatement createTableType:
                    Execute(t.CreateTableType(createTableType));
                    break;
                case CreateTypeUddtStatement createType:
                    Execute(t.CreateDomain(createType));
                    break;
                case DropTypeStatement dropType:
                    DropType(dropType, t);
                    break;
                case TruncateTableStatement truncate:
                    Execute(new PgStatement { Sql = "TRUNCATE TABLE " + t.ObjectName(truncate.TableName) + " RESTART IDENTITY", IsDdl = true });
                    break;
                case UpdateStatisticsStatement updateStatistics:
                    Execute(new PgStatement { Sql = "ANALYZE " + t.ObjectName(updateStatistics.SchemaObjectName) });
                    break;
                case CreateOrAlterProcedureStatement createOrAlterProcedure:
                    StoreProcedure(createOrAlterProcedure, true, true);
                    break;
                case AlterProcedureStatement alterProcedure:
                    StoreProcedure(alterProcedure, false, true);
                    break;
                case CreateProcedureStatement createProcedure:
                    StoreProcedure(createProcedure, true, false);
                    break;
                case DropProcedureStatement dropProcedure:
                    DropProcedures(dropProcedure);
                    break;
                case ExecuteStatement execute:
                    Execute(execute);
                    break;
                case BeginEndBlockStatement block:
                    return RunStatements(block.StatementList.Statements);
                case IfStatement ifStatement:
                    if (Evaluate(ifStatement.Predicate))
                    {
                        return Run(ifStatement.ThenStatement);
                    }

                    return ifStatement.ElseStatement != null ? Run(ifStatement.ElseStatement) : Flow.Next;
                case WhileStatement whileStatement:
                    while (Evaluate(whileStatement.Predicate))
                    {
                        var flow = Run(whileStatement.Statement);
                        if (flow == Flow.Break)
                        {
                            break;
                        }

                        if (flow == Flow.Return)
                        {
                            return flow;
                        }
                    }

                    break;
                case BreakStatement _:
                    return Flow.Break;
                case ContinueStatement _:
                    return Flow.Continue;
                case ReturnStatement returnStatement:
                    if (returnStatement.Expression != null)
                    {
                        _Frame.ReturnValue = Convert.ToInt32(EvaluateScalar(returnStatement.Expression, new ColumnInfo { Type = SqlDbType.Int }), CultureInfo.InvariantCulture);
                    }

                    return Flow.Return;
                case TryCatchStatement tryCatch:
                    return TryCatch(tryCatch);
                case DeclareVariableStatement declare:
                    foreach (var element in declare.Declarations)
                    {
                        TypeMap.ToPostgres(element.DataType, out var info);
                        _Frame.Variables[element.VariableName.Value] = new Variable
                        {
                            Info = info,
                            Value = element.Value != null ? EvaluateScalar(element.Value, info) : DBNull.Value
                        };
                    }

                    break;
                case DeclareTableVariableStatement declareTable:
                    DeclareTable(declareTable.Body.VariableName.Value, declareTable.Body.Definition);
                    break;
                case SetVariableStatement set:
                    SetVariable(set);
                    break;
                case PrintStatement print:
                    _Items.Add(new Message { Number = 0, Class = 0, State = 1, Text = Convert.ToString(EvaluateScalar(print.Expression, new ColumnInfo { Type = SqlDbType.NVarChar, Size = -1 }), CultureInfo.InvariantCulture) });
                    break;
                case RaiseErrorStatement raise:
                    RaiseError(raise);
                    break;
                case ThrowStatement throwStatement:
                    if (throwStatement.ErrorNumber == null)
                    {
                        throw _CurrentError ?? new TSqlException(10704, "To rethrow an error, a THROW statement must be used inside a CATCH block. Insert the THROW statement inside a CATCH block, or add error parameters to the THROW statement.", 15);
                    }

                    throw new TSqlException(Convert.ToInt32(EvaluateScalar(throwStatement.ErrorNumber, new ColumnInfo { Type = SqlDbType.Int }), CultureInfo.InvariantCulture),
                                            Convert.ToString(EvaluateScalar(throwStatement.Message, new ColumnInfo { Type = SqlDbType.NVarChar, Size = -1 }), CultureInfo.InvariantCulture),
                                            16, Convert.ToByte(EvaluateScalar(throwStatement.State, new ColumnInfo { Type = SqlDbType.Int }), CultureInfo.InvariantCulture));
                case BeginTransactionStatement _:
                    Begin();
                    break;
                case CommitTransactionStatement _:
                    if (_TranCount == 0)
                    {
                        throw new TSqlException(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                    }

                    Commit();
                    break;
                case RollbackTransactionStatement rollback:
                    if (_TranCount == 0)
                    {
                        throw new TSqlException(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
                    }

                    if (rollback.Name != null && !rollback.Name.Identifier?.Value.Equals("tran", StringComparison.OrdinalIgnoreCase) == true && _TranCount > 0 && SavepointExists(rollback.Name.Identifier.Value))
                    {
                        PostgresQueryEngine.Execute(_Connection, "ROLLBACK TO SAVEPOINT " + Translator.QuoteName("save_" + rollback.Name.Identifier.Value));
                    }
                    else
                    {
                        Rollback();
                    }

                    _SavepointActive = false;
                    break;
                case SaveTransactionStatement save:
                    if (_TranCount == 0)
                    {
                        throw new TSqlException(628, "Cannot issue SAVE TRANSACTION when there is no active transaction.");
                    }

                    // The statement savepoint is released first, so that releasing it later keeps this one.
                    PostgresQueryEngine.Execute(_Connection, (_SavepointActive ? "RELEASE SAVEPOINT " + StatementSavepoint + "; " : string.Empty) + "SAVEPOINT " + Translator.QuoteName("save_" + save.Name.Identifier.Value));
                    _SavepointActive = false;
                    _Savepoints.Add(save.Name.Identifier.Value);
                    break;
                case SetTransactionIsolationLevelStatement isolation:
                    _IsolationLevel = isolation.Level switch
                    {
                        Microsoft.SqlServer.TransactSql.ScriptDom.IsolationLevel.ReadUncommitted => System.Data.IsolationLevel.ReadUncommitted,
                        Microsoft.SqlServer.TransactSql.ScriptDom.IsolationLevel.RepeatableRead => System.Data.IsolationLevel.RepeatableRead,
                        Microsoft.SqlServer.TransactSql.ScriptDom.IsolationLevel.Serializable => System.Data.IsolationLevel.Serializable,
                        Microsoft.SqlServer.TransactSql.ScriptDom.IsolationLevel.Snapshot => System.Data.IsolationLevel.Snapshot,
                        _ => System.Data.IsolationLevel.ReadCommitted
                    };
                    break;
                case PredicateSetStatement predicateSet:
                    if ((predicateSet.Options & SetOptions.NoCount) != 0)
                    {
                        _NoCount = predicateSet.IsOn;
                    }

                    if ((predicateSet.Options & SetOptions.XactAbort) != 0)
                    {
                        _XactAbort = predicateSet.IsOn;
                    }

                    break;
                // These SET options, CHECKPOINT and DBCC are accepted and have no effect. In SQL
                // Server they do act: SET ROWCOUNT limits the rows a statement affects, and SET
                // IDENTITY_INSERT controls whether explicit identity values may be inserted.
                case SetIdentityInsertStatement _:
                case SetCommandStatement _:
                case SetRowCountStatement _:
                case SetTextSizeStatement _:
                case SetStatisticsStatement _:
                case SetOnOffStatement _:
                case CheckpointStatement _:
                case DbccStatement _:
                    break;
                case UseStatement use:
                    Use(use.DatabaseName.Value);
                    break;
                case CreateDatabaseStatement createDatabase:
                    CreateDatabase(createDatabase);
                    break;
                case DropDatabaseStatement dropDatabase:
                    DropDatabase(dropDatabase);
                    break;
                case AlterDatabaseSetStatement alterDatabase:
                    AlterDatabase(alterDatabase);
                    break;
                // Any ALTER DATABASE form other than SET only reports completion here, while SQL
                // Server applies it.
                case AlterDatabaseStatement _:
                    Done();
                    break;
                case CreateLoginStatement createLogin:
                    CreateLogin(createLogin);
                    break;
                case AlterLoginOptionsStatement alterLogin:
                    AlterLogin(alterLogin);
                    break;
                // Enabling or disabling a login has no effect here, while SQL Server changes
                // whether the login can connect.
                case AlterLoginEnableDisableStatement _:
                    Done();
                    break;
                case DropLoginStatement dropLogin:
                    RequireSysadmin();
                    _Engine.DropLogin(dropLogin.Name.Value);
                    Done();
                    break;
                case CreateUserStatement createUser:
                    CreateUser(createUser);
                    break;
                case DropUserStatement dropUser:
                    DropUser(dropUser);
                    break;
                case CreateRoleStatement createRole:
                    CreateRole(createRole.Name.Value);
                    break;
                case AlterRoleStatement alterRole:
                    AlterRole(alterRole);
                    break;
                // Only the principals of GRANT, DENY and REVOKE are passed on, to CheckPrincipals.
                // The permissions and objects the statement names never reach anything, whereas
                // SQL Server records them.
                case GrantStatement grant:
                    CheckPrincipals(grant.Principals);
                    break;
                case DenyStatement deny:
                    CheckPrincipals(deny.Principals);
                    break;
                case RevokeStatement revoke:
                    CheckPrincipals(revoke.Principals);
                    break;
                default:
                    throw new TSqlException(40000, $"This server does not support the statement {statement.GetType().Name}.");
            }

            return Flow.Next;
        }

        private void Done()
        {
            _Items.Add(new RowCount(null));
        }

        private Flow TryCatch(TryCatchStatement tryCatch)
        {
            try
            {
                _InTry++;
                try
                {
                    return RunStatements(tryCatch.TryStatements.Statements);
                }
                finally
                {
                    _InTry--;
                }
            }
            catch (TSqlException ex)
            {
                _LastError = ex.Number;
                if ((ex.AbortsTransaction || _XactAbort) && _TranCount > 0)
                {
                    Rollback();
                }

                var previous = _CurrentError;
                _CurrentError = ex;
                try
                {
                    return RunStatements(tryCatch.CatchStatements.Statements);
                }
                finally
                {
                    _CurrentError = previous;
                }
            }
        }

        private void RaiseError(RaiseErrorStatement raise)
        {
            var text = EvaluateScalar(raise.FirstParameter, new ColumnInfo { Type = SqlDbType.NVarChar, Size = -1 });
            int severity = Convert.ToInt32(EvaluateScalar(raise.SecondParameter, new ColumnInfo { Type = SqlDbType.Int }), CultureInfo.InvariantCulture);
            int state = Convert.ToInt32(EvaluateScalar(raise.ThirdParameter, new ColumnInfo { Type = SqlDbType.Int }), CultureInfo.InvariantCulture);
            var arguments = raise.OptionalParameters.Select(p => EvaluateScalar(p, new ColumnInfo { Type = SqlDbType.NVarChar, Size = -1 })).ToList();
            int number = 50000;
            string message = Convert.ToString(text, CultureInfo.InvariantCulture);
            if (raise.FirstParameter is IntegerLiteral)
            {
                number = int.Parse(message, CultureInfo.InvariantCulture);
                message = $"Error {number}, severity {severity}, state {state} was raised, but no message with that error number was found in sys.messages.";
            }

            int next = 0;
            // Each format specifier becomes the next argument as plain invariant text, and any
            // specifier without an argument becomes "(null)". Width, precision, flags and radix
            // are ignored, so %5d and %x come out as plain decimal text. SQL Server applies them,
            // padding %5d and writing %x in hexadecimal.
            message = System.Text.RegularExpressions.Regex.Replace(message, "%[-+ 0#]*[0-9]*(?:\\.[0-9]+)?(?:h|l)?[sdiuxXo]", m => next < arguments.Count ? Convert.ToString(arguments[next++], CultureInfo.InvariantCulture) : "(null)");
            var error = new TSqlException(number, message, (byte)Math.Min(Math.Max(severity, 0), 25), (byte)state);
            if (severity <= 10)
            {
                _Items.Add(new Message { Number = number, Class = (byte)severity, State = (byte)state, Text = message });
                return;
            }

            if (_InTry > 0)
            {
                throw error;
            }

            _LastError = number;
            _Items.Add(error.ToMessage(1));
        }

        private int _InTry;

        private readonly List<string> _Savepoints = new List<string>();

        private bool SavepointExists(string name)
        {
            return _Savepoints.Contains(name);
        }

        // ---------- expressions evaluated for control flow ----------

        private bool Evaluate(BooleanExpression predicate)
        {
            var parameters = new List<NpgsqlParameter>();
            var t = NewTranslator(parameters);
            var value = Scalar(new PgStatement { Sql = "SELECT CASE WHEN " + t.Bool(predicate) + " THEN 1 ELSE 0 END", Parameters = parameters });
            return Convert.ToInt32(value, CultureInfo.InvariantCulture) == 1;
        }

        private object EvaluateScalar(ScalarExpression expression, ColumnInfo info)
        {
            switch (expression)
            {
                case null:
                    return DBNull.Value;
                case StringLiteral text when info.Type == SqlDbType.NVarChar || info.Type == SqlDbType.VarChar:
                    return text.Value;
                case IntegerLiteral integer when info.Type == SqlDbType.Int && int.TryParse(integer.Value, out int number):
                    return number;
                case NullLiteral _:
                    return DBNull.Value;
                case VariableReference variable when _Frame.Variables.TryGetValue(variable.Name, out var v) && v.Info.Type == info.Type && v.Table == null:
                    return v.Value;
            }

            var parameters = new List<NpgsqlParameter>();
            var t = NewTranslator(parameters);
            string pgType = TypeMap.ToPostgres(info);
            var value = Scalar(new PgStatement { Sql = "SELECT CAST(" + t.Expr(expression) + " AS " + pgType + ")", Parameters = parameters }, info);
            return value;
        }

        private object Scalar(PgStatement statement, ColumnInfo info = null)
        {
            var result = Run(statement, true);
            if (result == null || result.Rows.Count == 0)
            {
                return DBNull.Value;
            }

            var value = result.Rows[0][0];
            if (info != null && info.Type == SqlDbType.TinyInt && value is short s)
            {
                return (byte)s;
            }

            return value;
        }

        private void SetVariable(SetVariableStatement set)
        {
            if (!_Frame.Variables.TryGetValue(set.Variable.Name, out var variable) || variable.Table != null)
            {
                throw new TSqlException(137, $"Must declare the scalar variable \"{set.Variable.Name}\".", 15, 2);
            }

            // Cursor variables and SET @v = CURSOR are refused with error 40000, while SQL Server
            // supports them.
            if (set.Expression == null || set.CursorDefinition != null)
            {
                throw new TSqlException(40000, "This server does not support cursors.");
            }

            ScalarExpression expression = set.Expression;
            if (set.AssignmentKind != AssignmentKind.Equals)
            {
                var kind = set.AssignmentKind switch
                {
                    AssignmentKind.AddEquals => BinaryExpressionType.Add,
                    AssignmentKind.SubtractEquals => BinaryExpressionType.Subtract,
                    AssignmentKind.MultiplyEquals => BinaryExpressionType.Multiply,
                    AssignmentKind.DivideEquals => BinaryExpressionType.Divide,
                    _ => BinaryExpressionType.Modulo
                };
                expression = new BinaryExpression { FirstExpression = set.Variable, SecondExpression = new ParenthesisExpression { Expression = set.Expression }, BinaryExpressionType = kind };
            }

            variable.Value = EvaluateScalar(expression, variable.Info);
            _RowCount = 1;
        }

        private void SelectIntoVariables(SelectStatement select, QuerySpecification spec)
        {
            var targets = spec.SelectElements.Select(e => e as SelectSetVariable ?? throw new TSqlException(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.", 15)).ToList();
            var parameters = new List<NpgsqlParameter>();
            var t = NewTranslator(parameters);
            var statement = t.Select(select);
            var result = Run(statement, true);
            foreach (var row in result.Rows)
            {
                for (int i = 0; i < targets.Count; i++)
                {
                    if (!_Frame.Variables.TryGetValue(targets[i].Variable.Name, out var variable))
                    {
                        throw new TSqlException(137, $"Must declare the scalar variable \"{targets[i].Variable.Name}\".", 15, 2);
                    }

                    variable.Value = Coerce(row[i], variable.Info);
                }
            }

            _RowCount = result.Rows.Count;
        }

        private static object Coerce(object value, ColumnInfo info)
        {
            if (value == null || value is DBNull)
            {
                return DBNull.Value;
            }

            var type = TypeMap.ToNpgsqlDbType(info);
            var converted = TypeMap.ToPostgresValue(type, value);
            return info.Type == SqlDbType.TinyInt ? (object)System.Convert.ToByte(converted, CultureInfo.InvariantCulture) : converted;
        }

        // ---------- values the translator asks for ----------

        public string VariableParameter(Translator translator, string name)
        {
            if (!_Frame.Variables.TryGetValue(name, out var variable) || variable.Table != null)
            {
                throw new TSqlException(137, $"Must declare the scalar variable \"{name}\".", 15, 2);
            }

            return translator.Parameter(variable.Value, variable.Info);
        }

        public string TableVariable(string name)
        {
            if (!_Frame.Variables.TryGetValue(name, out var variable) || variable.Table == null)
            {
                throw new TSqlException(1087, $"Must declare the table variable \"{name}\".", 15, 2);
            }

            return Translator.QuoteName(variable.Table);
        }

        public string GlobalVariable(Translator translator, string name)
        {
            switch (name.ToUpperInvariant())
            {
                case "@@ROWCOUNT":
                    return translator.Parameter(_RowCount, new ColumnInfo { Type = SqlDbType.Int });
                case "@@IDENTITY":
                    return translator.Parameter(_Identity.HasValue ? (object)_Identity.Value : DBNull.Value, new ColumnInfo { Type = SqlDbType.Decimal, Precision = 38, Scale = 0 });
                case "@@TRANCOUNT":
                    return translator.Parameter(_TranCount, new ColumnInfo { Type = SqlDbType.Int });
                case "@@ERROR":
                    return translator.Parameter(_LastError, new ColumnInfo { Type = SqlDbType.Int });
                case "@@SPID":
                    return translator.Parameter((short)SessionId, new ColumnInfo { Type = SqlDbType.SmallInt });
                case "@@VERSION":
                    return translator.Parameter($"Microsoft SQL Server 2016 ({PostgresQueryEngine.ProductVersion}) stand-in on {PostgresVersion()}", new ColumnInfo { Type = SqlDbType.NVarChar, Size = -1 });
                case "@@SERVERNAME":
                case "@@SERVICENAME":
                    return translator.Parameter(name.ToUpperInvariant() == "@@SERVERNAME" ? Environment.MachineName : "MSSQLSERVER", new ColumnInfo { Type = SqlDbType.NVarChar, Size = 256 });
                case "@@LANGUAGE":
                    return translator.Parameter("us_english", new ColumnInfo { Type = SqlDbType.NVarChar, Size = 256 });
                case "@@MAX_PRECISION":
                    return translator.Parameter((byte)38, new ColumnInfo { Type = SqlDbType.TinyInt });
                case "@@DBTS":
                    return "(SELECT int8send(last_value) FROM tsql.rowversion_seq)";
                case "@@OPTIONS":
                    // The same fixed value is always returned. In SQL Server, @@OPTIONS follows
                    // the session's SET options, such as NOCOUNT.
                    return translator.Parameter(5496, new ColumnInfo { Type = SqlDbType.Int });
                case "@@PROCID":
                    // The value is always 0, while SQL Server gives the object id of the module
                    // that is running.
                    return translator.Parameter(0, new ColumnInfo { Type = SqlDbType.Int });
                default:
                    throw new TSqlException(137, $"Must declare the scalar variable \"{name}\".", 15, 2);
            }
        }

        private string PostgresVersion()
        {
            return Convert.ToString(PostgresQueryEngine.Query(_Connection, "SELECT version()")[0][0], CultureInfo.InvariantCulture);
        }

        public string ErrorFunction(Translator translator, string name)
        {
            var error = _CurrentError;
            switch (name)
            {
                case "ERROR_MESSAGE":
                    return translator.Parameter(error?.Message ?? (object)DBNull.Value, new ColumnInfo { Type = SqlDbType.NVarChar, Size = 8000 });
                case "ERROR_NUMBER":
                    return translator.Parameter(error?.Number ?? (object)DBNull.Value, new ColumnInfo { Type = SqlDbType.Int });
                case "ERROR_SEVERITY":
                    return translator.Parameter(error?.Severity ?? (object)DBNull.Value, new ColumnInfo { Type = SqlDbType.Int });
                case "ERROR_STATE":
                    return translator.Parameter(error?.State ?? (object)DBNull.Value, new ColumnInfo { Type = SqlDbType.Int });
                case "ERROR_LINE":
                    // The value is always 1 while an error is current. SQL Server gives the line
                    // where the error occurred.
                    return translator.Parameter(error != null ? 1 : (object)DBNull.Value, new ColumnInfo { Type = SqlDbType.Int });
                default:
                    // ERROR_PROCEDURE and any other name land here. A batch frame keeps an empty
                    // ProcedureName, so an error outside a procedure gives an empty string, where
                    // SQL Server gives NULL.
                    return translator.Parameter(error != null ? _Frame.ProcedureName : (object)DBNull.Value, new ColumnInfo { Type = SqlDbType.NVarChar, Size = 256 });
            }
        }

        /// <summary>SERVERPROPERTY: what this server reports of itself.</summary>
        public string ServerProperty(Translator translator, ScalarExpression argument)
        {
            string property = argument is StringLiteral literal ? literal.Value
                : argument is VariableReference variable && _Frame.Variables.TryGetValue(variable.Name, out var v) ? Convert.ToString(v.Value, CultureInfo.InvariantCulture) : null;
            var text = new ColumnInfo { Type = SqlDbType.NVarChar, Size = 256 };
            var number = new ColumnInfo { Type = SqlDbType.Int };
            // Every property has a fixed answer, apart from the machine name and the process id.
            // Any name that is not listed, including a NULL argument, gives NULL.
            switch ((property ?? string.Empty).ToLowerInvariant())
            {
                case "machinename":
                case "computernamephysicalnetbios":
                case "servername":
                    return translator.Parameter(Environment.MachineName, text);
                case "instancename":
                    return translator.Parameter(DBNull.Value, text);
                case "edition":
                    return translator.Parameter("Express Edition (64-bit)", text);
                case "engineedition":
                    return translator.Parameter(4, number);
                case "editionid":
                    return translator.Parameter(-1592396055, number);
                case "productversion":
                    return translator.Parameter(PostgresQueryEngine.ProductVersion, text);
                case "productlevel":
                    return translator.Parameter("RTM", text);
                case "productmajorversion":
                    return translator.Parameter(PostgresQueryEngine.ProductVersion.Split('.')[0], text);
                case "collation":
                    return translator.Parameter("SQL_Latin1_General_CP1_CI_AS", text);
                case "isintegratedsecurityonly":
                case "isclustered":
                case "isfulltextinstalled":
                case "ishadrenabled":
                case "issingleuser":
                    return translator.Parameter(0, number);
                case "processid":
                    // This is the id of the process running this code. In SQL Server it is the id
                    // of the server's own service process.
                    return translator.Parameter(Environment.ProcessId, number);
                default:
                    return translator.Parameter(DBNull.Value, text);
            }
        }

        public string DatabaseProperty(Translator translator, string property)
        {
            var text = new ColumnInfo { Type = SqlDbType.NVarChar, Size = 256 };
            // The same values come back for every database, whatever its actual state. SQL
            // Server's DATABASEPROPERTYEX reports each database's own settings, so, for example, a
            // database set to SINGLE_USER or FULL recovery still reads MULTI_USER and SIMPLE here.
            switch ((property ?? string.Empty).ToLowerInvariant())
            {
                case "status":
                    return translator.Parameter("ONLINE", text);
                case "recovery":
                    return translator.Parameter("SIMPLE", text);
                case "updateability":
                    return translator.Parameter("READ_WRITE", text);
                case "useraccess":
                    return translator.Parameter("MULTI_USER", text);
                case "collation":
                    return translator.Parameter("SQL_Latin1_General_CP1_CI_AS", text);
                case "version":
                    return translator.Parameter(852, new ColumnInfo { Type = SqlDbType.Int });
                default:
                    return translator.Parameter(DBNull.Value, text);
            }
        }

        /// <summary>The identity column of a table, or null; cached until the session changes the schema.</summary>
        public string IdentityColumn(string table)
        {
            if (!_IdentityColumns.TryGetValue(table, out var column))
            {
                column = PostgresQueryEngine.Query(_Connection, "SELECT attname::text FROM pg_attribute WHERE attrelid = to_regclass(@t) AND attidentity <> '' AND attnum > 0 AND NOT attisdropped", ("t", table))
                    .Select(r => (string)r[0]).FirstOrDefault();
                _IdentityColumns[table] = column;
            }

            return column;
        }
    }
}
