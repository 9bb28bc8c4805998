// Stand-in for SQL Server (see README): T-SQL expressions and queries, parsed by ScriptDom, written as PostgreSQL.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Npgsql;

namespace SqlServer.Engine
{
    /// <summary>One PostgreSQL statement made from a T-SQL statement.</summary>
    internal sealed class PgStatement
    {
        public string Sql;
        public List<NpgsqlParameter> Parameters = new List<NpgsqlParameter>();

        /// <summary>The names SQL Server gives the result columns (null: PostgreSQL's names).</summary>
        public List<string> ResultNames;

        /// <summary>INSERT, UPDATE, DELETE or null, for the wording of constraint errors.</summary>
        public string Kind;

        /// <summary>Whether the rows it returns go to the client (a SELECT or an OUTPUT clause).</summary>
        public bool ReturnsRows;

        /// <summary>The identity column that RETURNING hands back as the last column, for SCOPE_IDENTITY().</summary>
        public string IdentityColumn;

        /// <summary>Whether the statement changes the schema, so cached table facts are dropped.</summary>
        public bool IsDdl;
    }

    /// <summary>Writes T-SQL as PostgreSQL. One instance per statement: it collects that statement's parameters.</summary>
    internal sealed partial class Translator
    {
        private static readonly HashSet<string> ServerTables = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "databases", "sysdatabases", "server_principals", "sql_logins", "syslogins", "server_role_members"
        };

        private readonly PostgresSession _Session;
        private readonly List<NpgsqlParameter> _Parameters;
        private readonly HashSet<string> _Ctes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private bool _InOutput;

        public Translator(PostgresSession session, List<NpgsqlParameter> parameters)
        {
            _Session = session;
            _Parameters = parameters;
        }

        public static string QuoteName(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        public static string QuoteString(string value)
        {
            return "'" + value.Replace("'", "''") + "'";
        }

        public string Parameter(object value, ColumnInfo info)
        {
            _Parameters.Add(TypeMap.ToParameter(info, value));
            return "$" + _Parameters.Count.ToString(CultureInfo.InvariantCulture);
        }

        private static string FragmentText(TSqlFragment fragment)
        {
            return string.Concat(Enumerable.Range(fragment.FirstTokenIndex, Math.Max(0, fragment.LastTokenIndex - fragment.FirstTokenIndex + 1)).Select(i => fragment.ScriptTokenStream?[i].Text)).Trim();
        }

        private static TSqlException NotSupported(TSqlFragment fragment)
        {
            string text = fragment == null ? string.Empty : string.Concat(Enumerable.Range(fragment.FirstTokenIndex, Math.Max(0, fragment.LastTokenIndex - fragment.FirstTokenIndex + 1)).Select(i => fragment.ScriptTokenStream?[i].Text));
            if (text.Length > 80)
            {
                text = text.Substring(0, 80) + "...";
            }

            return new TSqlException(40000, $"This server does not support the statement or expression '{text}' ({fragment?.GetType().Name}).");
        }

        // ---------- names ----------

        /// <summary>The PostgreSQL name of a table, view or type; server-wide system views are filled into temporary tables first.</summary>
        public string ObjectName(SchemaObjectName name)
        {
            string baseName = name.BaseIdentifier.Value;
            string schema = name.SchemaIdentifier?.Value;
            string database = name.DatabaseIdentifier?.Value;
            if (baseName.StartsWith("#", StringComparison.Ordinal))
            {
                return QuoteName(baseName);
            }

            if (schema == null && database == null && _Ctes.Contains(baseName))
            {
                return QuoteName(baseName);
            }

            bool system = schema != null && schema.Equals("sys", StringComparison.OrdinalIgnoreCase)
                          || (schema == null || schema.Equals("dbo", StringComparison.OrdinalIgnoreCase)) && baseName.StartsWith("sys", StringComparison.OrdinalIgnoreCase) && IsSystemView(baseName);
            if (system)
            {
                if (ServerTables.Contains(baseName))
                {
                    return _Session.MaterializeServerView(baseName.ToLowerInvariant());
                }

                return "sys." + QuoteName(baseName.ToLowerInvariant());
            }

            if (schema != null && schema.Equals("INFORMATION_SCHEMA", StringComparison.OrdinalIgnoreCase))
            {
                return "\"INFORMATION_SCHEMA\"." + QuoteName(baseName.ToUpperInvariant());
            }

            if (database != null && !database.Equals(_Session.Database, StringComparison.OrdinalIgnoreCase) && !database.Equals("tempdb", StringComparison.OrdinalIgnoreCase))
            {
                throw new TSqlException(40515, $"Reference to database and/or server name in '{database}.{schema}.{baseName}' is not supported by this server.", 15);
            }

            return schema == null ? QuoteName(baseName) : QuoteName(schema) + "." + QuoteName(baseName);
        }

        private static bool IsSystemView(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "sysdatabases":
                case "sysobjects":
                case "syslogins":
                case "sysusers":
                case "syscolumns":
                case "sysindexes":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>The schema and name of a table as text, for catalog look-ups.</summary>
        public static string SchemaOf(SchemaObjectName name)
        {
            return name.SchemaIdentifier?.Value ?? "dbo";
        }

        private string Column(MultiPartIdentifier identifier)
        {
            var parts = identifier.Identifiers.Select(i => i.Value).ToList();
            // Dropping the inserted and deleted prefixes makes both refer to the row that
            // RETURNING gives. For an UPDATE, PostgreSQL returns the new row, so deleted.col gives
            // the updated value here, unlike SQL Server, where it gives the value from before the
            // update.
            if (_InOutput && parts.Count == 2 && (parts[0].Equals("inserted", StringComparison.OrdinalIgnoreCase) || parts[0].Equals("deleted", StringComparison.OrdinalIgnoreCase)))
            {
                parts.RemoveAt(0);
            }

            if (parts.Count >= 2 && parts[parts.Count - 2].StartsWith("@", StringComparison.Ordinal))
            {
                parts[parts.Count - 2] = _Session.TableVariable(parts[parts.Count - 2]).Trim('"');
            }

            return string.Join(".", parts.Select(QuoteName));
        }

        // ---------- scalar expressions ----------

        public string Expr(ScalarExpression expression)
        {
            switch (expression)
            {
                case null:
                    return "NULL";
                case ColumnReferenceExpression column:
                    if (column.ColumnType == ColumnType.Wildcard)
                    {
                        return column.MultiPartIdentifier == null ? "*" : Column(column.MultiPartIdentifier) + ".*";
                    }

                    if (column.MultiPartIdentifier == null)
                    {
                        throw NotSupported(column);
                    }

                    return Column(column.MultiPartIdentifier);
                case IntegerLiteral integer:
                    return integer.Value;
                case NumericLiteral numeric:
                    return numeric.Value;
                case RealLiteral real:
                    return "CAST(" + real.Value + " AS double precision)";
                case MoneyLiteral money:
                    return money.Value.TrimStart('$');
                case StringLiteral text:
                    return QuoteString(text.Value);
                case BinaryLiteral binary:
                    return "'\\x" + binary.Value.Substring(2) + "'::bytea";
                case NullLiteral _:
                    return "NULL";
                case DefaultLiteral _:
                    return "DEFAULT";
                case VariableReference variable:
                    return _Session.VariableParameter(this, variable.Name);
                case GlobalVariableExpression global:
                    return _Session.GlobalVariable(this, global.Name);
                case ParenthesisExpression parenthesis:
                    return "(" + Expr(parenthesis.Expression) + ")";
                case UnaryExpression unary:
                    return (unary.UnaryExpressionType == UnaryExpressionType.Negative ? "-" : unary.UnaryExpressionType == UnaryExpressionType.BitwiseNot ? "~" : "+") + Expr(unary.Expression);
                case BinaryExpression binary:
                    return Binary(binary);
                case CastCall cast:
                    return Cast(Expr(cast.Parameter), cast.DataType);
                // TRY_CAST and TRY_CONVERT become plain casts in this stub. A value that does not
                // convert raises a PostgreSQL error, unlike SQL Server, which returns NULL.
                case TryCastCall tryCast:
                    return Cast(Expr(tryCast.Parameter), tryCast.DataType);
                case ConvertCall convert:
                    return Convert(convert.DataType, convert.Parameter, convert.Style);
                case TryConvertCall tryConvert:
                    return Convert(tryConvert.DataType, tryConvert.Parameter, tryConvert.Style);
                case ScalarSubquery subquery:
                    return "(" + Query(subquery.QueryExpression, false, out _) + ")";
                case SearchedCaseExpression searched:
                    return "CASE " + string.Join(" ", searched.WhenClauses.Select(w => "WHEN " + Bool(w.WhenExpression) + " THEN " + Expr(w.ThenExpression)))
                           + (searched.ElseExpression != null ? " ELSE " + Expr(searched.ElseExpression) : string.Empty) + " END";
                case SimpleCaseExpression simple:
                    return "CASE " + Expr(simple.InputExpression) + " " + string.Join(" ", simple.WhenClauses.Select(w => "WHEN " + Expr(w.WhenExpression) + " THEN " + Expr(w.ThenExpression)))
                           + (simple.ElseExpression != null ? " ELSE " + Expr(simple.ElseExpression) : string.Empty) + " END";
                case CoalesceExpression coalesce:
                    return "COALESCE(" + string.Join(", ", coalesce.Expressions.Select(Expr)) + ")";
                case NullIfExpression nullIf:
                    return "NULLIF(" + Expr(nullIf.FirstExpression) + ", " + Expr(nullIf.SecondExpression) + ")";
                case IIfCall iif:
                    return "CASE WHEN " + Bool(iif.Predicate) + " THEN " + Expr(iif.ThenExpression) + " ELSE " + Expr(iif.ElseExpression) + " END";
                case LeftFunctionCall left:
                    return "left(" + string.Join(", ", left.Parameters.Select(Expr)) + ")";
                case RightFunctionCall right:
                    return "right(" + string.Join(", ", right.Parameters.Select(Expr)) + ")";
                case ParameterlessCall parameterless:
                    switch (parameterless.ParameterlessCallType)
                    {
                        case ParameterlessCallType.CurrentTimestamp:
                            return "LOCALTIMESTAMP(3)";
                        case ParameterlessCallType.SystemUser:
                            return Parameter(_Session.LoginName, Text());
                        default:
                            return Parameter(_Session.UserName, Text());
                    }

                case FunctionCall function:
                    return Function(function);
                case NextValueForExpression next:
                    return "nextval(" + QuoteString(ObjectName(next.SequenceName)) + ")";
                default:
                    throw NotSupported(expression);
            }
        }

        private static ColumnInfo Text()
        {
            return new ColumnInfo { Type = SqlDbType.NVarChar, Size = -1 };
        }

        private static ColumnInfo Int()
        {
            return new ColumnInfo { Type = SqlDbType.Int };
        }

        private string Binary(BinaryExpression binary)
        {
            string op;
            switch (binary.BinaryExpressionType)
            {
                case BinaryExpressionType.Add: op = "+"; break;
                case BinaryExpressionType.Subtract: op = "-"; break;
                case BinaryExpressionType.Multiply: op = "*"; break;
                case BinaryExpressionType.Divide: op = "/"; break;
                case BinaryExpressionType.Modulo: op = "%"; break;
                case BinaryExpressionType.BitwiseAnd: op = "&"; break;
                case BinaryExpressionType.BitwiseOr: op = "|"; break;
                case BinaryExpressionType.BitwiseXor: op = "#"; break;
                default: throw NotSupported(binary);
            }

            string first = Expr(binary.FirstExpression);
            string second = Expr(binary.SecondExpression);
            // The + is treated as concatenation only when one side is a string literal, or a
            // parenthesis or addition containing one. SQL Server also concatenates two character
            // columns or variables with +, but here that is sent to PostgreSQL as an arithmetic +.
            if (op == "+" && (IsString(binary.FirstExpression) || IsString(binary.SecondExpression)))
            {
                return "(" + first + ")::text || (" + second + ")::text";
            }

            return first + " " + op + " " + second;
        }

        private static bool IsString(ScalarExpression expression)
        {
            return expression is StringLiteral || expression is ParenthesisExpression p && IsString(p.Expression) || expression is BinaryExpression b && b.BinaryExpressionType == BinaryExpressionType.Add && (IsString(b.FirstExpression) || IsString(b.SecondExpression));
        }

        public string Cast(string value, DataTypeReference type)
        {
            string pgType = TypeMap.ToPostgres(type, out var info);
            if (info.Type == SqlDbType.Bit)
            {
                // T-SQL turns any non-zero number and the strings 'true'/'false' into a bit.
                return "(CASE WHEN (" + value + ") IS NULL THEN NULL ELSE CAST((" + value + ")::text AS text) NOT IN ('0', 'false', 'False', 'FALSE') END)";
            }

            return "CAST(" + value + " AS " + pgType + ")";
        }

        private string Convert(DataTypeReference type, ScalarExpression value, ScalarExpression style)
        {
            if (style is IntegerLiteral literal && type is SqlDataTypeReference sql &&
                (sql.SqlDataTypeOption == SqlDataTypeOption.NVarChar || sql.SqlDataTypeOption == SqlDataTypeOption.VarChar || sql.SqlDataTypeOption == SqlDataTypeOption.NChar || sql.SqlDataTypeOption == SqlDataTypeOption.Char))
            {
                string format = null;
                switch (literal.Value)
                {
                    case "120":
                    case "20":
                        format = "YYYY-MM-DD HH24:MI:SS";
                        break;
                    case "121":
                    case "21":
                        format = "YYYY-MM-DD HH24:MI:SS.MS";
                        break;
                    case "126":
                        format = "YYYY-MM-DD\"T\"HH24:MI:SS.MS";
                        break;
                    case "112":
                        format = "YYYYMMDD";
                        break;
                    case "23":
                        format = "YYYY-MM-DD";
                        break;
                }

                if (format != null)
                {
                    return Cast("to_char(" + Expr(value) + ", " + QuoteString(format) + ")", type);
                }
            }

            // Only the styles listed above are applied, and only when converting to a character
            // type. Any other style, and any style on a conversion from text, is dropped and the
            // value is cast plainly, whereas SQL Server applies it.
            return Cast(Expr(value), type);
        }

        private string Function(FunctionCall function)
        {
            string name = function.FunctionName.Value.ToUpperInvariant();
            var args = function.Parameters;
            string Arg(int i) => i < args.Count ? (args[i] is DefaultLiteral ? "NULL" : Expr(args[i])) : "NULL";
            string All() => string.Join(", ", args.Select((a, i) => Arg(i)));
            string Literal(int i) => i >= args.Count ? null : args[i] is StringLiteral s ? s.Value : args[i] is ColumnReferenceExpression c && c.MultiPartIdentifier != null ? c.MultiPartIdentifier.Identifiers.Last().Value : FragmentText(args[i]);

            if (function.CallTarget != null)
            {
                if (function.CallTarget is MultiPartIdentifierCallTarget target)
                {
                    return string.Join(".", target.MultiPartIdentifier.Identifiers.Select(i => QuoteName(i.Value))) + "." + QuoteName(function.FunctionName.Value) + "(" + All() + ")";
                }

                throw NotSupported(function);
            }

            string over = function.OverClause == null ? string.Empty : " " + Over(function.OverClause);
            string distinct = function.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : string.Empty;
            switch (name)
            {
                case "COUNT":
                    return "(count(" + distinct + All() + ")" + over + ")::int";
                case "COUNT_BIG":
                    return "count(" + distinct + All() + ")" + over;
                case "SUM":
                case "AVG":
                case "MIN":
                case "MAX":
                case "STDEV":
                case "VAR":
                    return name.ToLowerInvariant().Replace("stdev", "stddev").Replace("var", "variance") + "(" + distinct + All() + ")" + over;
                case "ROW_NUMBER":
                case "RANK":
                case "DENSE_RANK":
                case "NTILE":
                case "LAG":
                case "LEAD":
                case "FIRST_VALUE":
                case "LAST_VALUE":
                    return name.ToLowerInvariant() + "(" + All() + ")" + over;
                case "STRING_AGG":
                    return "string_agg((" + Arg(0) + ")::text, " + Arg(1) + ")";
                case "GETDATE":
                case "SYSDATETIME":
                    return name == "GETDATE" ? "LOCALTIMESTAMP(3)" : "LOCALTIMESTAMP";
                case "GETUTCDATE":
                case "SYSUTCDATETIME":
                    return name == "GETUTCDATE" ? "(now() AT TIME ZONE 'UTC')::timestamp(3)" : "(now() AT TIME ZONE 'UTC')::timestamp";
                case "SYSDATETIMEOFFSET":
                    return "now()";
                case "NEWID":
                // NEWSEQUENTIALID gives a random UUID here, unlike SQL Server, which gives GUIDs
                // that increase within the machine.
                case "NEWSEQUENTIALID":
                    return "gen_random_uuid()";
                case "ISNULL":
                    return "COALESCE(" + All() + ")";
                case "LEN":
                    return "length(rtrim((" + Arg(0) + ")::text))";
                case "DATALENGTH":
                    return "tsql.datalength(" + Arg(0) + ")";
                case "SUBSTRING":
                    return "substr(" + All() + ")";
                case "CHARINDEX":
                    return "tsql.charindex((" + Arg(0) + ")::text, (" + Arg(1) + ")::text" + (args.Count > 2 ? ", " + Arg(2) : string.Empty) + ")";
                // PATINDEX raises the not-supported error in this stub, although SQL Server
                // provides it.
                case "PATINDEX":
                    throw NotSupported(function);
                case "REPLICATE":
                    return "repeat(" + All() + ")";
                case "SPACE":
                    return "repeat(' ', " + Arg(0) + ")";
                case "STUFF":
                    return "overlay(" + Arg(0) + " placing " + Arg(3) + " from " + Arg(1) + " for " + Arg(2) + ")";
                case "UPPER":
                case "LOWER":
                case "LTRIM":
                case "RTRIM":
                case "TRIM":
                case "REPLACE":
                case "REVERSE":
                case "CONCAT":
                case "CONCAT_WS":
                case "ABS":
                case "FLOOR":
                case "SIGN":
                case "SQRT":
                case "POWER":
                case "EXP":
                case "LOG10":
                    return name.ToLowerInvariant() + "(" + All() + ")";
                case "CEILING":
                    return "ceil(" + All() + ")";
                case "ROUND":
                    // A missing length becomes 0, whereas SQL Server rejects ROUND with a single
                    // argument. A third argument, which makes SQL Server truncate instead of
                    // round, is ignored.
                    return "round(" + Arg(0) + ", " + (args.Count > 1 ? Arg(1) : "0") + ")";
                case "LOG":
                    // The second argument, which is the base in SQL Server, is ignored, so LOG(x,
                    // b) always gives the natural logarithm here.
                    return "ln(" + Arg(0) + ")";
                case "ISNUMERIC":
                    // Only plain decimal numbers match. SQL Server's ISNUMERIC also returns 1 for
                    // forms such as exponent notation ('1e5') and currency symbols.
                    return "CASE WHEN (" + Arg(0) + ")::text ~ '^\\s*[-+]?([0-9]+\\.?[0-9]*|\\.[0-9]+)\\s*$' THEN 1 ELSE 0 END";
                case "CHOOSE":
                    return "(ARRAY[" + string.Join(", ", args.Skip(1).Select((a, i) => Arg(i + 1))) + "])[" + Arg(0) + "]";
                case "YEAR":
                case "MONTH":
                case "DAY":
                    return "extract(" + name.ToLowerInvariant() + " FROM " + Arg(0) + ")::int";
                case "DATEPART":
                    return "extract(" + DatePart(Literal(0), function) + " FROM " + Arg(1) + ")::int";
                case "DATEADD":
                    return "(" + Arg(2) + " + (" + Arg(1) + ") * interval '1 " + DatePart(Literal(0), function) + "')";
                case "DATEDIFF":
                    return "tsql.datediff(" + QuoteString(Literal(0) ?? "day") + ", (" + Arg(1) + ")::timestamp, (" + Arg(2) + ")::timestamp)";
                case "EOMONTH":
                    // EOMONTH's optional second argument, the number of months to add in SQL
                    // Server, is ignored.
                    return "(date_trunc('month', " + Arg(0) + ") + interval '1 month' - interval '1 day')::date";
                // SCOPE_IDENTITY and IDENT_CURRENT both give the session's @@IDENTITY, and
                // IDENT_CURRENT's table argument is ignored. SQL Server keeps all three apart by
                // scope and by table.
                case "SCOPE_IDENTITY":
                    return _Session.GlobalVariable(this, "@@IDENTITY");
                case "IDENT_CURRENT":
                    return _Session.GlobalVariable(this, "@@IDENTITY");
                case "DB_NAME":
                    return args.Count == 0 ? Parameter(_Session.Database, Text()) : "(SELECT datname::text FROM pg_database WHERE oid::int = " + Arg(0) + ")";
                case "DB_ID":
                    return args.Count == 0 ? "(SELECT oid::int FROM pg_database WHERE datname = current_database())" : "(SELECT oid::int FROM pg_database WHERE lower(datname) = lower(" + Arg(0) + "))";
                case "OBJECT_ID":
                    return "tsql.object_id(" + Arg(0) + (args.Count > 1 ? ", " + Arg(1) : string.Empty) + ")";
                case "OBJECT_NAME":
                case "OBJECT_SCHEMA_NAME":
                case "SCHEMA_ID":
                case "SCHEMA_NAME":
                case "TYPE_ID":
                case "COL_LENGTH":
                case "COLUMNPROPERTY":
                case "INDEXPROPERTY":
                    if ((name == "SCHEMA_ID" || name == "SCHEMA_NAME") && args.Count == 0)
                    {
                        return name == "SCHEMA_NAME" ? "'dbo'::text" : "tsql.schema_id('dbo')";
                    }

                    return "tsql." + name.ToLowerInvariant() + "(" + All() + ")";
                case "HOST_NAME":
                    return Parameter(_Session.HostName, Text());
                case "APP_NAME":
                    return Parameter(_Session.ApplicationName, Text());
                case "SUSER_SNAME":
                case "SUSER_NAME":
                case "ORIGINAL_LOGIN":
                    return args.Count == 0 ? Parameter(_Session.LoginName, Text()) : throw NotSupported(function);
                case "SUSER_SID":
                    return args.Count == 0 ? Parameter(_Session.LoginSid, new ColumnInfo { Type = SqlDbType.VarBinary, Size = 85 }) : throw NotSupported(function);
                case "USER_NAME":
                case "CURRENT_USER":
                    return Parameter(_Session.UserName, Text());
                case "USER_ID":
                    // The stub returns 1 for a sysadmin session and NULL otherwise, ignoring any
                    // argument. SQL Server returns the id of the database user.
                    return Parameter(_Session.IsSysadmin ? 1 : (object)DBNull.Value, Int());
                // The role, securable or database named in the arguments is ignored, and the
                // answer depends only on whether the session is sysadmin. SQL Server checks the
                // named role, permission or database.
                case "IS_SRVROLEMEMBER":
                    return Parameter(_Session.IsSysadmin ? 1 : 0, Int());
                case "IS_MEMBER":
                case "HAS_PERMS_BY_NAME":
                case "HAS_DBACCESS":
                    return Parameter(_Session.IsSysadmin ? 1 : 0, Int());
                case "SERVERPROPERTY":
                    return _Session.ServerProperty(this, args.Count > 0 ? args[0] : null);
                case "DATABASEPROPERTYEX":
                    return _Session.DatabaseProperty(this, Literal(1));
                case "ERROR_MESSAGE":
                case "ERROR_NUMBER":
                case "ERROR_SEVERITY":
                case "ERROR_STATE":
                case "ERROR_LINE":
                case "ERROR_PROCEDURE":
                    return _Session.ErrorFunction(this, name);
                // Only 1 and 0 come back here. SQL Server also returns -1 when a transaction can
                // only be rolled back.
                case "XACT_STATE":
                    return Parameter(_Session.InTransaction ? 1 : 0, Int());
                // PostgreSQL's hashtext of the arguments joined with '|' gives different numbers
                // from SQL Server's CHECKSUM and BINARY_CHECKSUM.
                case "CHECKSUM":
                case "BINARY_CHECKSUM":
                    return "hashtext(concat_ws('|', " + All() + "))";
                // FORMAT raises the not-supported error in this stub, although SQL Server provides
                // it.
                case "FORMAT":
                    throw NotSupported(function);
                default:
                    return QuoteName(function.FunctionName.Value.ToLowerInvariant()) + "(" + distinct + All() + ")" + over;
            }
        }

        private static string DatePart(string part, TSqlFragment fragment)
        {
            switch ((part ?? string.Empty).ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return "year";
                case "quarter": case "qq": case "q": return "quarter";
                case "month": case "mm": case "m": return "month";
                case "dayofyear": case "dy": case "y": return "doy";
                case "day": case "dd": case "d": return "day";
                // PostgreSQL's week is the ISO week, not SQL Server's week count starting from 1
                // January.
                case "week": case "wk": case "ww": return "week";
                // PostgreSQL's dow counts Sunday as 0, while SQL Server's weekday under the
                // default DATEFIRST counts Sunday as 1, so results here are one lower.
                case "weekday": case "dw": return "dow";
                case "hour": case "hh": return "hour";
                case "minute": case "mi": case "n": return "minute";
                case "second": case "ss": case "s": return "second";
                // PostgreSQL's milliseconds field includes the seconds, so 12.345 seconds gives
                // 12345, where SQL Server's millisecond part gives 345. Microseconds behave the
                // same way.
                case "millisecond": case "ms": return "milliseconds";
                case "microsecond": case "mcs": return "microseconds";
                default: throw NotSupported(fragment);
            }
        }

        private string Over(OverClause over)
        {
            var parts = new List<string>();
            if (over.Partitions.Count > 0)
            {
                parts.Add("PARTITION BY " + string.Join(", ", over.Partitions.Select(Expr)));
            }

            if (over.OrderByClause != null)
            {
                parts.Add(OrderBy(over.OrderByClause));
            }

            return "OVER (" + string.Join(" ", parts) + ")";
        }

        // ---------- predicates ----------

        public string Bool(BooleanExpression expression)
        {
            switch (expression)
            {
                case BooleanComparisonExpression comparison:
                    return Expr(comparison.FirstExpression) + " " + Comparison(comparison.ComparisonType, comparison) + " " + Expr(comparison.SecondExpression);
                case BooleanBinaryExpression binary:
                    return Bool(binary.FirstExpression) + (binary.BinaryExpressionType == BooleanBinaryExpressionType.And ? " AND " : " OR ") + Bool(binary.SecondExpression);
                case BooleanNotExpression not:
                    return "NOT " + Bool(not.Expression);
                case BooleanParenthesisExpression parenthesis:
                    return "(" + Bool(parenthesis.Expression) + ")";
                case BooleanIsNullExpression isNull:
                    return Expr(isNull.Expression) + (isNull.IsNot ? " IS NOT NULL" : " IS NULL");
                case InPredicate inPredicate:
                    return Expr(inPredicate.Expression) + (inPredicate.NotDefined ? " NOT IN (" : " IN (")
                           + (inPredicate.Subquery != null ? Query(inPredicate.Subquery.QueryExpression, false, out _) : string.Join(", ", inPredicate.Values.Select(Expr))) + ")";
                case LikePredicate like:
                    return "(" + Expr(like.FirstExpression) + ")::text" + (like.NotDefined ? " NOT ILIKE " : " ILIKE ") + "(" + Expr(like.SecondExpression) + ")::text ESCAPE "
                           + (like.EscapeExpression != null ? Expr(like.EscapeExpression) : "''");
                case ExistsPredicate exists:
                    return "EXISTS (" + Query(exists.Subquery.QueryExpression, false, out _) + ")";
                case BooleanTernaryExpression ternary:
                    return Expr(ternary.FirstExpression) + (ternary.TernaryExpressionType == BooleanTernaryExpressionType.NotBetween ? " NOT BETWEEN " : " BETWEEN ")
                           + Expr(ternary.SecondExpression) + " AND " + Expr(ternary.ThirdExpression);
                case SubqueryComparisonPredicate subquery:
                    return Expr(subquery.Expression) + " " + Comparison(subquery.ComparisonType, subquery) + " "
                           + (subquery.SubqueryComparisonPredicateType == SubqueryComparisonPredicateType.All ? "ALL" : subquery.SubqueryComparisonPredicateType == SubqueryComparisonPredicateType.None ? string.Empty : "ANY")
                           + " (" + Query(subquery.Subquery.QueryExpression, false, out _) + ")";
                default:
                    throw NotSupported(expression);
            }
        }

        private static string Comparison(BooleanComparisonType type, TSqlFragment fragment)
        {
            switch (type)
            {
                case BooleanComparisonType.Equals: return "=";
                case BooleanComparisonType.GreaterThan: return ">";
                case BooleanComparisonType.LessThan: return "<";
                case BooleanComparisonType.GreaterThanOrEqualTo: return ">=";
                case BooleanComparisonType.LessThanOrEqualTo: return "<=";
                case BooleanComparisonType.NotEqualToBrackets:
                case BooleanComparisonType.NotEqualToExclamation: return "<>";
                case BooleanComparisonType.NotLessThan: return ">=";
                case BooleanComparisonType.NotGreaterThan: return "<=";
                default: throw NotSupported(fragment);
            }
        }

        // ---------- queries ----------

        /// <summary>A query expression; <paramref name="names"/> gets the names SQL Server gives its columns.</summary>
        public string Query(QueryExpression query, bool topLevel, out List<string> names)
        {
            string body;
            names = null;
            switch (query)
            {
                case QuerySpecification specification:
                    body = Specification(specification, out names);
                    break;
                case QueryParenthesisExpression parenthesis:
                    body = "(" + Query(parenthesis.QueryExpression, false, out names) + ")";
                    break;
                case BinaryQueryExpression binary:
                    string op = binary.BinaryQueryExpressionType == BinaryQueryExpressionType.Union ? "UNION" : binary.BinaryQueryExpressionType == BinaryQueryExpressionType.Except ? "EXCEPT" : "INTERSECT";
                    body = Query(binary.FirstQueryExpression, false, out names) + " " + op + (binary.All ? " ALL " : " ") + Query(binary.SecondQueryExpression, false, out _);
                    break;
                default:
                    throw NotSupported(query);
            }

            // FOR XML and FOR JSON, which SQL Server supports, raise the not-supported error here.
            if (query.ForClause != null)
            {
                throw NotSupported(query.ForClause);
            }

            if (query.OrderByClause != null)
            {
                body += " " + OrderBy(query.OrderByClause);
            }

            if (query is QuerySpecification spec && spec.TopRowFilter != null)
            {
                // TOP (n) PERCENT is valid in SQL Server but raises the not-supported error in
                // this stub.
                if (spec.TopRowFilter.Percent)
                {
                    throw NotSupported(spec.TopRowFilter);
                }

                body += spec.TopRowFilter.WithTies
                    ? " FETCH FIRST (" + Expr(spec.TopRowFilter.Expression) + ") ROWS WITH TIES"
                    : " LIMIT (" + Expr(spec.TopRowFilter.Expression) + ")";
            }

            if (query.OffsetClause != null)
            {
                body += " OFFSET (" + Expr(query.OffsetClause.OffsetExpression) + ") ROWS";
                if (query.OffsetClause.FetchExpression != null)
                {
                    body += " FETCH NEXT (" + Expr(query.OffsetClause.FetchExpression) + ") ROWS ONLY";
                }
            }

            return body;
        }

        public string OrderBy(OrderByClause orderBy)
        {
            return "ORDER BY " + string.Join(", ", orderBy.OrderByElements.Select(e => Expr(e.Expression) + (e.SortOrder == SortOrder.Descending ? " DESC" : " ASC")));
        }

        private string Specification(QuerySpecification query, out List<string> names)
        {
            names = new List<string>();
            var elements = new List<string>();
            foreach (var element in query.SelectElements)
            {
                switch (element)
                {
                    case SelectScalarExpression scalar:
                        string alias = scalar.ColumnName?.Value;
                        string value = Expr(scalar.Expression);
                        if (alias != null)
                        {
                            elements.Add(value + " AS " + QuoteName(alias));
                            names?.Add(alias);
                        }
                        else if (scalar.Expression is ColumnReferenceExpression column && column.MultiPartIdentifier != null)
                        {
                            elements.Add(value);
                            names?.Add(column.MultiPartIdentifier.Identifiers.Last().Value);
                        }
                        else
                        {
                            elements.Add(value);
                            names?.Add(string.Empty);
                        }

                        break;
                    case SelectStarExpression star:
                        elements.Add(star.Qualifier == null ? "*" : Column(star.Qualifier) + ".*");
                        names = null;
                        break;
                    case SelectSetVariable setVariable:
                        elements.Add(Expr(setVariable.Expression));
                        names?.Add(setVariable.Variable.Name);
                        break;
                    default:
                        throw NotSupported(element);
                }
            }

            string sql = "SELECT " + (query.UniqueRowFilter == UniqueRowFilter.Distinct ? "DISTINCT " : string.Empty) + string.Join(", ", elements);
            if (query.FromClause != null)
            {
                sql += " FROM " + string.Join(", ", query.FromClause.TableReferences.Select(Table));
            }

            if (query.WhereClause != null)
            {
                if (query.WhereClause.SearchCondition == null)
                {
                    throw NotSupported(query.WhereClause);
                }

                sql += " WHERE " + Bool(query.WhereClause.SearchCondition);
            }

            if (query.GroupByClause != null)
            {
                sql += " GROUP BY " + string.Join(", ", query.GroupByClause.GroupingSpecifications.Select(g => g is ExpressionGroupingSpecification e ? Expr(e.Expression) : throw NotSupported(g)));
            }

            if (query.HavingClause != null)
            {
                sql += " HAVING " + Bool(query.HavingClause.SearchCondition);
            }

            return sql;
        }

        public string Table(TableReference reference)
        {
            switch (reference)
            {
                case NamedTableReference named:
                    return ObjectName(named.SchemaObject) + Alias(named.Alias);
                case QueryDerivedTable derived:
                    return "(" + Query(derived.QueryExpression, false, out _) + ")" + Alias(derived.Alias, derived.Columns);
                case QualifiedJoin join:
                    string type = join.QualifiedJoinType == QualifiedJoinType.Inner ? " INNER JOIN " : join.QualifiedJoinType == QualifiedJoinType.LeftOuter ? " LEFT OUTER JOIN "
                        : join.QualifiedJoinType == QualifiedJoinType.RightOuter ? " RIGHT OUTER JOIN " : " FULL OUTER JOIN ";
                    return Table(join.FirstTableReference) + type + Table(join.SecondTableReference) + " ON " + Bool(join.SearchCondition);
                case UnqualifiedJoin unqualified:
                    switch (unqualified.UnqualifiedJoinType)
                    {
                        case UnqualifiedJoinType.CrossJoin:
                            return Table(unqualified.FirstTableReference) + " CROSS JOIN " + Table(unqualified.SecondTableReference);
                        case UnqualifiedJoinType.CrossApply:
                            return Table(unqualified.FirstTableReference) + " CROSS JOIN LATERAL " + Table(unqualified.SecondTableReference);
                        default:
                            return Table(unqualified.FirstTableReference) + " LEFT JOIN LATERAL " + Table(unqualified.SecondTableReference) + " ON true";
                    }

                case JoinParenthesisTableReference parenthesis:
                    return "(" + Table(parenthesis.Join) + ")";
                case SchemaObjectFunctionTableReference function:
                    string name = function.SchemaObject.SchemaIdentifier != null && function.SchemaObject.SchemaIdentifier.Value.Equals("sys", StringComparison.OrdinalIgnoreCase)
                        ? "sys." + QuoteName(function.SchemaObject.BaseIdentifier.Value.ToLowerInvariant())
                        : ObjectName(function.SchemaObject);
                    return name + "(" + string.Join(", ", function.Parameters.Select(p => p is DefaultLiteral ? "NULL" : Expr(p))) + ")" + Alias(function.Alias, function.Columns);
                case VariableTableReference variable:
                    return _Session.TableVariable(variable.Variable.Name) + Alias(variable.Alias);
                case InlineDerivedTable inline:
                    return "(VALUES " + string.Join(", ", inline.RowValues.Select(r => "(" + string.Join(", ", r.ColumnValues.Select(Expr)) + ")")) + ")" + Alias(inline.Alias, inline.Columns);
                default:
                    throw NotSupported(reference);
            }
        }

        private static string Alias(Identifier alias, IList<Identifier> columns = null)
        {
            if (alias == null)
            {
                return string.Empty;
            }

            return " AS " + QuoteName(alias.Value) + (columns != null && columns.Count > 0 ? "(" + string.Join(", ", columns.Select(c => QuoteName(c.Value))) + ")" : string.Empty);
        }

        // ---------- statements that read or change rows ----------

        public PgStatement Select(SelectStatement select)
        {
            var statement = new PgStatement { Parameters = _Parameters, ReturnsRows = true };
            string with = With(select.WithCtesAndXmlNamespaces);
            string query = Query(select.QueryExpression, true, out var names);
            if (select.Into != null)
            {
                string target = ObjectName(select.Into);
                statement.Sql = "CREATE " + (select.Into.BaseIdentifier.Value.StartsWith("#", StringComparison.Ordinal) ? "TEMP " : string.Empty) + "TABLE " + target + " AS " + with + query;
                statement.ReturnsRows = false;
                statement.IsDdl = true;
                return statement;
            }

            statement.Sql = with + query;
            statement.ResultNames = names;
            return statement;
        }

        private string With(WithCtesAndXmlNamespaces with)
        {
            if (with == null || with.CommonTableExpressions.Count == 0)
            {
                return string.Empty;
            }

            foreach (var cte in with.CommonTableExpressions)
            {
                _Ctes.Add(cte.ExpressionName.Value);
            }

            bool recursive = with.CommonTableExpressions.Any(c => c.QueryExpression is BinaryQueryExpression);
            return "WITH " + (recursive ? "RECURSIVE " : string.Empty) + string.Join(", ", with.CommonTableExpressions.Select(c =>
                QuoteName(c.ExpressionName.Value) + (c.Columns.Count > 0 ? "(" + string.Join(", ", c.Columns.Select(i => QuoteName(i.Value))) + ")" : string.Empty)
                + " AS (" + Query(c.QueryExpression, false, out _) + ")")) + " ";
        }

        private string Target(TableReference target, out string catalogName)
        {
            switch (target)
            {
                case NamedTableReference named:
                    catalogName = ObjectName(named.SchemaObject);
                    return catalogName + Alias(named.Alias);
                case VariableTableReference variable:
                    catalogName = _Session.TableVariable(variable.Variable.Name);
                    return catalogName;
                default:
                    throw NotSupported(target);
            }
        }

        private string Output(OutputClause output, OutputIntoClause outputInto, out List<string> names)
        {
            names = null;
            var clause = (IList<SelectElement>)output?.SelectColumns ?? outputInto?.SelectColumns;
            if (clause == null)
            {
                return null;
            }

            _InOutput = true;
            try
            {
                names = new List<string>();
                var parts = new List<string>();
                foreach (var element in clause)
                {
                    if (element is SelectScalarExpression scalar)
                    {
                        string alias = scalar.ColumnName?.Value ?? (scalar.Expression is ColumnReferenceExpression c ? c.MultiPartIdentifier.Identifiers.Last().Value : string.Empty);
                        parts.Add(Expr(scalar.Expression) + (alias.Length > 0 ? " AS " + QuoteName(alias) : string.Empty));
                        names.Add(alias);
                    }
                    else if (element is SelectStarExpression)
                    {
                        parts.Add("*");
                        names = null;
                    }
                    else
                    {
                        throw NotSupported(element);
                    }
                }

                return " RETURNING " + string.Join(", ", parts);
            }
            finally
            {
                _InOutput = false;
            }
        }

        /// <summary>Wraps a statement with OUTPUT ... INTO in a CTE that inserts its rows into the target.</summary>
        private string OutputInto(string dml, OutputIntoClause into)
        {
            string target = Target(into.IntoTable, out _);
            string columns = into.IntoTableColumns.Count > 0 ? " (" + string.Join(", ", into.IntoTableColumns.Select(c => QuoteName(c.MultiPartIdentifier.Identifiers.Last().Value))) + ")" : string.Empty;
            return "WITH \"output\" AS (" + dml + ") INSERT INTO " + target + columns + " SELECT * FROM \"output\"";
        }

        public PgStatement Insert(InsertStatement insert)
        {
            var spec = insert.InsertSpecification;
            var statement = new PgStatement { Parameters = _Parameters, Kind = "INSERT" };
            string with = With(insert.WithCtesAndXmlNamespaces);
            // INSERT TOP (n), which SQL Server accepts, raises the not-supported error here.
            if (spec.TopRowFilter != null)
            {
                throw NotSupported(spec.TopRowFilter);
            }

            string target = Target(spec.Target, out string catalogName);
            string sql = "INSERT INTO " + target;
            if (spec.Columns.Count > 0)
            {
                sql += " (" + string.Join(", ", spec.Columns.Select(c => QuoteName(c.MultiPartIdentifier.Identifiers.Last().Value))) + ")";
            }

            switch (spec.InsertSource)
            {
                case ValuesInsertSource values when values.IsDefaultValues:
                    sql += " DEFAULT VALUES";
                    break;
                case ValuesInsertSource values:
                    sql += " VALUES " + string.Join(", ", values.RowValues.Select(r => "(" + string.Join(", ", r.ColumnValues.Select(Expr)) + ")"));
                    break;
                case SelectInsertSource select:
                    sql += " " + Query(select.Select, false, out _);
                    break;
                default:
                    throw NotSupported(spec.InsertSource);
            }

            string returning = Output(spec.OutputClause, spec.OutputIntoClause, out var names);
            string identity = _Session.IdentityColumn(catalogName);
            if (spec.OutputIntoClause != null)
            {
                statement.Sql = OutputInto(sql + returning, spec.OutputIntoClause);
                return statement;
            }

            if (returning != null)
            {
                statement.ReturnsRows = true;
                statement.ResultNames = names;
                if (identity != null && names != null)
                {
                    returning += ", " + QuoteName(identity);
                    statement.IdentityColumn = identity;
                }
            }
            else if (identity != null)
            {
                returning = " RETURNING " + QuoteName(identity);
                statement.IdentityColumn = identity;
            }

            statement.Sql = with + sql + returning;
            return statement;
        }

        public PgStatement Update(UpdateStatement update)
        {
            var spec = update.UpdateSpecification;
            var statement = new PgStatement { Parameters = _Parameters, Kind = "UPDATE" };
            string with = With(update.WithCtesAndXmlNamespaces);
            // UPDATE TOP (n) and WHERE CURRENT OF are valid in SQL Server but raise the
            // not-supported error here. Delete below does the same.
            if (spec.TopRowFilter != null || spec.WhereClause?.Cursor != null)
            {
                throw NotSupported(update);
            }

            string target = UpdateTarget(spec.Target, spec.FromClause, out string from, out string joinCondition);
            var sets = new List<string>();
            foreach (var set in spec.SetClauses)
            {
                // Only =, +=, -=, *= and /= on a column are translated. SET @variable = ... and
                // SQL Server's %=, &=, |= and ^= raise the not-supported error here.
                if (!(set is AssignmentSetClause assignment) || assignment.Column == null || assignment.Variable != null)
                {
                    throw NotSupported(set);
                }

                string column = QuoteName(assignment.Column.MultiPartIdentifier.Identifiers.Last().Value);
                string value = Expr(assignment.NewValue);
                switch (assignment.AssignmentKind)
                {
                    case AssignmentKind.Equals:
                        break;
                    case AssignmentKind.AddEquals:
                        value = column + " + " + value;
                        break;
                    case AssignmentKind.SubtractEquals:
                        value = column + " - " + value;
                        break;
                    case AssignmentKind.MultiplyEquals:
                        value = column + " * " + value;
                        break;
                    case AssignmentKind.DivideEquals:
                        value = column + " / " + value;
                        break;
                    default:
                        throw NotSupported(set);
                }

                sets.Add(column + " = " + value);
            }

            string sql = "UPDATE " + target + " SET " + string.Join(", ", sets) + from;
            var conditions = new List<string>();
            if (joinCondition != null)
            {
                conditions.Add(joinCondition);
            }

            if (spec.WhereClause != null)
            {
                conditions.Add("(" + Bool(spec.WhereClause.SearchCondition) + ")");
            }

            if (conditions.Count > 0)
            {
                sql += " WHERE " + string.Join(" AND ", conditions);
            }

            string returning = Output(spec.OutputClause, spec.OutputIntoClause, out var names);
            if (spec.OutputIntoClause != null)
            {
                statement.Sql = with + OutputInto(sql + returning, spec.OutputIntoClause);
                return statement;
            }

            statement.ReturnsRows = returning != null;
            statement.ResultNames = names;
            statement.Sql = with + sql + returning;
            return statement;
        }

        /// <summary>
        /// The target of UPDATE/DELETE. T-SQL's "UPDATE a ... FROM t AS a JOIN u ON c" becomes
        /// "UPDATE t AS a ... FROM u WHERE c" when the target is the first table of the FROM and joined inner.
        /// </summary>
        private string UpdateTarget(TableReference target, FromClause fromClause, out string from, out string joinCondition)
        {
            from = string.Empty;
            joinCondition = null;
            if (fromClause == null)
            {
                return Target(target, out _);
            }

            string targetName = target is NamedTableReference n && n.SchemaObject.SchemaIdentifier == null ? n.SchemaObject.BaseIdentifier.Value : null;
            var references = fromClause.TableReferences.ToList();
            var first = references[0];
            var joins = new List<(TableReference Table, BooleanExpression Condition)>();
            while (first is QualifiedJoin join && join.QualifiedJoinType == QualifiedJoinType.Inner)
            {
                joins.Insert(0, (join.SecondTableReference, join.SearchCondition));
                first = join.FirstTableReference;
            }

            // SQL Server also accepts a FROM whose first table is not the target, or one that uses
            // outer joins. Those shapes raise the not-supported error here, apart from the single
            // unaliased copy of the target handled below.
            if (!(first is NamedTableReference firstTable) || targetName == null
                || !(firstTable.Alias?.Value ?? firstTable.SchemaObject.BaseIdentifier.Value).Equals(targetName, StringComparison.OrdinalIgnoreCase))
            {
                if (target is NamedTableReference t && references.Count == 1 && first is NamedTableReference only && only.Alias == null
                    && only.SchemaObject.BaseIdentifier.Value.Equals(t.SchemaObject.BaseIdentifier.Value, StringComparison.OrdinalIgnoreCase) && joins.Count == 0)
                {
                    return Target(target, out _);
                }

                throw NotSupported(fromClause);
            }

            var others = joins.Select(j => Table(j.Table)).Concat(references.Skip(1).Select(Table)).ToList();
            if (others.Count > 0)
            {
                from = " FROM " + string.Join(", ", others);
            }

            var conditions = joins.Select(j => "(" + Bool(j.Condition) + ")").ToList();
            joinCondition = conditions.Count > 0 ? string.Join(" AND ", conditions) : null;
            return ObjectName(firstTable.SchemaObject) + Alias(firstTable.Alias);
        }

        public PgStatement Delete(DeleteStatement delete)
        {
            var spec = delete.DeleteSpecification;
            var statement = new PgStatement { Parameters = _Parameters, Kind = "DELETE" };
            string with = With(delete.WithCtesAndXmlNamespaces);
            if (spec.TopRowFilter != null || spec.WhereClause?.Cursor != null)
            {
                throw NotSupported(delete);
            }

            string target = UpdateTarget(spec.Target, spec.FromClause, out string from, out string joinCondition);
            string sql = "DELETE FROM " + target + (from.Length > 0 ? " USING " + from.Substring(" FROM ".Length) : string.Empty);
            var conditions = new List<string>();
            if (joinCondition != null)
            {
                conditions.Add(joinCondition);
            }

            if (spec.WhereClause != null)
            {
                conditions.Add("(" + Bool(spec.WhereClause.SearchCondition) + ")");
            }

            if (conditions.Count > 0)
            {
                sql += " WHERE " + string.Join(" AND ", conditions);
            }

            string returning = Output(spec.OutputClause, spec.OutputIntoClause, out var names);
            if (spec.OutputIntoClause != null)
            {
                statement.Sql = with + OutputInto(sql + returning, spec.OutputIntoClause);
                return statement;
            }

            statement.ReturnsRows = returning != null;
            statement.ResultNames = names;
            statement.Sql = with + sql + returning;
            return statement;
        }
    }
}
