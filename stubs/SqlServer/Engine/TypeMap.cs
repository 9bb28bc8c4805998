// Stand-in for SQL Server (see README): T-SQL data types in PostgreSQL, and PostgreSQL results in SQL Server's types.
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Npgsql;
using NpgsqlTypes;

namespace SqlServer.Engine
{
    /// <summary>Maps T-SQL data types to PostgreSQL types and PostgreSQL result columns back to SQL Server's types.</summary>
    internal static class TypeMap
    {
        /// <summary>The PostgreSQL type of a T-SQL data type, and the SQL Server column it stands for.</summary>
        public static string ToPostgres(DataTypeReference type, out ColumnInfo info)
        {
            info = new ColumnInfo();
            if (type is SqlDataTypeReference sql)
            {
                int? length = null;
                bool max = false;
                if (sql.Parameters.Count > 0)
                {
                    if (sql.Parameters[0] is MaxLiteral)
                    {
                        max = true;
                    }
                    else
                    {
                        length = int.Parse(sql.Parameters[0].Value, CultureInfo.InvariantCulture);
                    }
                }

                int? second = sql.Parameters.Count > 1 ? int.Parse(sql.Parameters[1].Value, CultureInfo.InvariantCulture) : (int?)null;
                return FromOption(sql.SqlDataTypeOption, length, max, second, info);
            }

            if (type is XmlDataTypeReference)
            {
                info.Type = SqlDbType.Xml;
                info.Size = -1;
                return "text";
            }

            if (type is UserDataTypeReference user)
            {
                string name = user.Name.BaseIdentifier.Value.ToLowerInvariant();
                if (user.Name.SchemaIdentifier == null)
                {
                    switch (name)
                    {
                        case "sysname":
                            info.Type = SqlDbType.NVarChar;
                            info.Size = 256;
                            return "varchar(128)";
                        case "rowversion":
                            return FromOption(SqlDataTypeOption.Rowversion, null, false, null, info);
                    }

                    if (Enum.TryParse(name, true, out SqlDataTypeOption option) && option != SqlDataTypeOption.None)
                    {
                        int? length = user.Parameters.Count > 0 && !(user.Parameters[0] is MaxLiteral) ? int.Parse(user.Parameters[0].Value, CultureInfo.InvariantCulture) : (int?)null;
                        return FromOption(option, length, user.Parameters.Count > 0 && user.Parameters[0] is MaxLiteral, null, info);
                    }
                }

                info.Type = SqlDbType.Udt;
                return Translator.QuoteName(user.Name.SchemaIdentifier?.Value ?? "dbo") + "." + Translator.QuoteName(user.Name.BaseIdentifier.Value);
            }

            throw new TSqlException(2715, $"Column, parameter, or variable: Cannot find data type {type}.");
        }

        private static string FromOption(SqlDataTypeOption option, int? length, bool max, int? second, ColumnInfo info)
        {
            info.Size = 0;
            switch (option)
            {
                case SqlDataTypeOption.BigInt:
                    info.Type = SqlDbType.BigInt;
                    return "bigint";
                case SqlDataTypeOption.Int:
                    info.Type = SqlDbType.Int;
                    return "integer";
                case SqlDataTypeOption.SmallInt:
                    info.Type = SqlDbType.SmallInt;
                    return "smallint";
                case SqlDataTypeOption.TinyInt:
                    info.Type = SqlDbType.TinyInt;
                    // SQL Server's tinyint only holds 0 to 255. Here it is stored as PostgreSQL
                    // smallint, and nothing checks that range, so negative values or values above
                    // 255 are accepted.
                    return "smallint";
                case SqlDataTypeOption.Bit:
                    info.Type = SqlDbType.Bit;
                    return "boolean";
                case SqlDataTypeOption.Decimal:
                case SqlDataTypeOption.Numeric:
                    info.Type = SqlDbType.Decimal;
                    // SQL Server rejects a precision above 38. This stub does not. The byte cast
                    // also wraps larger values, so a precision of 300 becomes 44.
                    info.Precision = (byte)(length ?? 18);
                    info.Scale = (byte)(second ?? 0);
                    return $"numeric({info.Precision},{info.Scale})";
                case SqlDataTypeOption.Money:
                    info.Type = SqlDbType.Money;
                    return "numeric(19,4)";
                case SqlDataTypeOption.SmallMoney:
                    info.Type = SqlDbType.SmallMoney;
                    return "numeric(10,4)";
                case SqlDataTypeOption.Float:
                    if (length.HasValue && length.Value <= 24)
                    {
                        info.Type = SqlDbType.Real;
                        return "real";
                    }

                    info.Type = SqlDbType.Float;
                    return "double precision";
                case SqlDataTypeOption.Real:
                    info.Type = SqlDbType.Real;
                    return "real";
                case SqlDataTypeOption.Char:
                case SqlDataTypeOption.NChar:
                    info.Type = option == SqlDataTypeOption.Char ? SqlDbType.Char : SqlDbType.NChar;
                    info.Size = (length ?? 1) * (option == SqlDataTypeOption.Char ? 1 : 2);
                    return $"char({length ?? 1})";
                case SqlDataTypeOption.VarChar:
                case SqlDataTypeOption.NVarChar:
                    info.Type = option == SqlDataTypeOption.VarChar ? SqlDbType.VarChar : SqlDbType.NVarChar;
                    if (max)
                    {
                        info.Size = -1;
                        return "text";
                    }

                    // With no length this always gives 1. SQL Server gives 1 in a declaration but
                    // 30 in CAST or CONVERT. Lengths above SQL Server's limits of 8000 for varchar
                    // and 4000 for nvarchar are not rejected here either.
                    info.Size = (length ?? 1) * (option == SqlDataTypeOption.VarChar ? 1 : 2);
                    return $"varchar({length ?? 1})";
                case SqlDataTypeOption.Text:
                case SqlDataTypeOption.NText:
                    info.Type = option == SqlDataTypeOption.Text ? SqlDbType.Text : SqlDbType.NText;
                    info.Size = -1;
                    return "text";
                case SqlDataTypeOption.Binary:
                case SqlDataTypeOption.VarBinary:
                case SqlDataTypeOption.Image:
                    info.Type = option == SqlDataTypeOption.Binary ? SqlDbType.Binary : option == SqlDataTypeOption.Image ? SqlDbType.Image : SqlDbType.VarBinary;
                    info.Size = max || option == SqlDataTypeOption.Image ? -1 : length ?? 1;
                    return "bytea";
                case SqlDataTypeOption.Rowversion:
                case SqlDataTypeOption.Timestamp:
                    info.Type = SqlDbType.Timestamp;
                    info.Size = 8;
                    return "bytea";
                case SqlDataTypeOption.UniqueIdentifier:
                    info.Type = SqlDbType.UniqueIdentifier;
                    return "uuid";
                case SqlDataTypeOption.Date:
                    info.Type = SqlDbType.Date;
                    return "date";
                case SqlDataTypeOption.Time:
                    info.Type = SqlDbType.Time;
                    info.Scale = (byte)(length ?? 7);
                    // The declared scale is only recorded, not applied. PostgreSQL time keeps
                    // microseconds, so a seventh fractional digit is lost. SQL Server's time(7)
                    // keeps steps of 100 nanoseconds.
                    return "time";
                case SqlDataTypeOption.DateTime:
                case SqlDataTypeOption.SmallDateTime:
                    info.Type = option == SqlDataTypeOption.DateTime ? SqlDbType.DateTime : SqlDbType.SmallDateTime;
                    // Both types store milliseconds here. SQL Server's datetime rounds to steps of
                    // .000, .003 or .007 seconds, and smalldatetime rounds to the nearest minute.
                    // So stored values can differ from SQL Server's.
                    return "timestamp(3)";
                case SqlDataTypeOption.DateTime2:
                    info.Type = SqlDbType.DateTime2;
                    info.Scale = (byte)(length ?? 7);
                    return "timestamp";
                case SqlDataTypeOption.DateTimeOffset:
                    info.Type = SqlDbType.DateTimeOffset;
                    info.Scale = (byte)(length ?? 7);
                    return "timestamptz";
                case SqlDataTypeOption.Sql_Variant:
                    info.Type = SqlDbType.Variant;
                    // Variant values are stored and read back as text, so their base type is lost.
                    // An int stored here returns as a string, while SQL Server's sql_variant keeps
                    // the int.
                    return "text";
                default:
                    throw new TSqlException(2715, $"Column, parameter, or variable: Cannot find data type {option.ToString().ToLowerInvariant()}.");
            }
        }

        /// <summary>The PostgreSQL type that holds values of a SQL Server column type.</summary>
        public static string ToPostgres(ColumnInfo info)
        {
            switch (info.Type)
            {
                case SqlDbType.BigInt: return "bigint";
                case SqlDbType.Int: return "integer";
                case SqlDbType.SmallInt:
                case SqlDbType.TinyInt: return "smallint";
                case SqlDbType.Bit: return "boolean";
                case SqlDbType.Decimal: return info.Precision > 0 ? $"numeric({info.Precision},{info.Scale})" : "numeric";
                case SqlDbType.Money:
                case SqlDbType.SmallMoney: return "numeric";
                case SqlDbType.Float: return "double precision";
                case SqlDbType.Real: return "real";
                case SqlDbType.Binary:
                case SqlDbType.VarBinary:
                case SqlDbType.Image:
                case SqlDbType.Timestamp: return "bytea";
                case SqlDbType.UniqueIdentifier: return "uuid";
                case SqlDbType.Date: return "date";
                case SqlDbType.Time: return "time";
                case SqlDbType.DateTime:
                case SqlDbType.SmallDateTime: return "timestamp(3)";
                case SqlDbType.DateTime2: return "timestamp";
                case SqlDbType.DateTimeOffset: return "timestamptz";
                default: return "text";
            }
        }

        public static NpgsqlDbType ToNpgsqlDbType(ColumnInfo info)
        {
            switch (info.Type)
            {
                case SqlDbType.BigInt: return NpgsqlDbType.Bigint;
                case SqlDbType.Int: return NpgsqlDbType.Integer;
                case SqlDbType.SmallInt:
                case SqlDbType.TinyInt: return NpgsqlDbType.Smallint;
                case SqlDbType.Bit: return NpgsqlDbType.Boolean;
                case SqlDbType.Decimal:
                case SqlDbType.Money:
                case SqlDbType.SmallMoney: return NpgsqlDbType.Numeric;
                case SqlDbType.Float: return NpgsqlDbType.Double;
                case SqlDbType.Real: return NpgsqlDbType.Real;
                case SqlDbType.Binary:
                case SqlDbType.VarBinary:
                case SqlDbType.Image:
                case SqlDbType.Timestamp: return NpgsqlDbType.Bytea;
                case SqlDbType.UniqueIdentifier: return NpgsqlDbType.Uuid;
                case SqlDbType.Date: return NpgsqlDbType.Date;
                case SqlDbType.Time: return NpgsqlDbType.Time;
                case SqlDbType.DateTime:
                case SqlDbType.SmallDateTime:
                case SqlDbType.DateTime2: return NpgsqlDbType.Timestamp;
                case SqlDbType.DateTimeOffset: return NpgsqlDbType.TimestampTz;
                default: return NpgsqlDbType.Text;
            }
        }

        /// <summary>The column a .NET value has when nothing else says it.</summary>
        public static ColumnInfo InferColumn(object value)
        {
            switch (value)
            {
                case int _: return new ColumnInfo { Type = SqlDbType.Int };
                case long _: return new ColumnInfo { Type = SqlDbType.BigInt };
                case short _: return new ColumnInfo { Type = SqlDbType.SmallInt };
                case byte _: return new ColumnInfo { Type = SqlDbType.TinyInt };
                case bool _: return new ColumnInfo { Type = SqlDbType.Bit };
                case decimal d: return new ColumnInfo { Type = SqlDbType.Decimal, Precision = 38, Scale = (byte)((decimal.GetBits(d)[3] >> 16) & 0xFF) };
                case double _: return new ColumnInfo { Type = SqlDbType.Float };
                case float _: return new ColumnInfo { Type = SqlDbType.Real };
                case byte[] _: return new ColumnInfo { Type = SqlDbType.VarBinary, Size = -1 };
                case Guid _: return new ColumnInfo { Type = SqlDbType.UniqueIdentifier };
                case DateTime _: return new ColumnInfo { Type = SqlDbType.DateTime2, Scale = 7 };
                case DateTimeOffset _: return new ColumnInfo { Type = SqlDbType.DateTimeOffset, Scale = 7 };
                case TimeSpan _: return new ColumnInfo { Type = SqlDbType.Time, Scale = 7 };
                // SQL Server types the literal 'abc' as varchar(3) and N'abc' as nvarchar(3). This
                // stub gives every string, and any other unlisted value, nvarchar(max).
                default: return new ColumnInfo { Type = SqlDbType.NVarChar, Size = -1 };
            }
        }

        /// <summary>A parameter for PostgreSQL holding a value of the given SQL Server type.</summary>
        public static NpgsqlParameter ToParameter(ColumnInfo info, object value)
        {
            var type = ToNpgsqlDbType(info);
            value = ToPostgresValue(type, value);
            return new NpgsqlParameter { NpgsqlDbType = type, Value = value ?? DBNull.Value };
        }

        public static object ToPostgresValue(NpgsqlDbType type, object value)
        {
            if (value == null || value is DBNull)
            {
                return DBNull.Value;
            }

            // Only a FormatException becomes a T-SQL error. An overflow, such as '99999999999' to
            // integer, escapes as a .NET OverflowException. SQL Server raises an overflow error
            // instead.
            try
            {
                switch (type)
                {
                    case NpgsqlDbType.Bigint: return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                    case NpgsqlDbType.Integer: return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    case NpgsqlDbType.Smallint: return Convert.ToInt16(value, CultureInfo.InvariantCulture);
                    // Only '1' and 'true' (any case) give true. Any other string, such as 'abc',
                    // gives false. SQL Server raises a conversion error for 'abc'.
                    case NpgsqlDbType.Boolean: return value is string s ? s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) : Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                    case NpgsqlDbType.Numeric: return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
                    case NpgsqlDbType.Double: return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    case NpgsqlDbType.Real: return Convert.ToSingle(value, CultureInfo.InvariantCulture);
                    case NpgsqlDbType.Uuid: return value is Guid ? value : Guid.Parse(value.ToString());
                    case NpgsqlDbType.Timestamp:
                        if (value is DateTimeOffset offset)
                        {
                            return offset.DateTime;
                        }

                        var dateTime = value is DateTime d ? d : DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture);
                        return DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified);
                    case NpgsqlDbType.Date: return value is DateTime date ? date.Date : DateTime.Parse(value.ToString(), CultureInfo.InvariantCulture).Date;
                    case NpgsqlDbType.TimestampTz:
                        return value is DateTimeOffset dto ? dto.ToUniversalTime() : value is DateTime dt ? new DateTimeOffset(DateTime.SpecifyKind(dt, DateTimeKind.Utc)) : DateTimeOffset.Parse(value.ToString(), CultureInfo.InvariantCulture).ToUniversalTime();
                    case NpgsqlDbType.Time: return value is TimeSpan ? value : TimeSpan.Parse(value.ToString(), CultureInfo.InvariantCulture);
                    case NpgsqlDbType.Bytea: return value is byte[] ? value : value is Guid g ? g.ToByteArray() : throw new TSqlException(257, $"Implicit conversion from data type {TypeName(value)} to varbinary is not allowed. Use the CONVERT function to run this query.");
                    // A byte array becomes text as "0x" followed by hex digits, so { 0x41 } gives
                    // "0x41". SQL Server's implicit binary-to-character conversion reads the bytes
                    // as characters and gives "A".
                    default: return Convert.ToString(value is byte[] bytes ? "0x" + Convert.ToHexString(bytes) : value, CultureInfo.InvariantCulture);
                }
            }
            catch (FormatException)
            {
                throw new TSqlException(245, $"Conversion failed when converting the {TypeName(value)} value '{value}' to data type {type.ToString().ToLowerInvariant()}.");
            }
        }

        private static string TypeName(object value)
        {
            return value is string ? "nvarchar" : InferColumn(value).Type.ToString().ToLowerInvariant();
        }

        /// <summary>The SQL Server column of a PostgreSQL result column, from the type name with its facets.</summary>
        public static ColumnInfo FromPostgres(string name, string dataTypeName)
        {
            var info = new ColumnInfo { Name = name };
            string baseName = dataTypeName;
            int? first = null;
            int? second = null;
            int open = dataTypeName.IndexOf('(');
            if (open > 0)
            {
                int close = dataTypeName.IndexOf(')', open);
                var facets = dataTypeName.Substring(open + 1, close - open - 1).Split(',');
                first = int.Parse(facets[0], CultureInfo.InvariantCulture);
                second = facets.Length > 1 ? int.Parse(facets[1], CultureInfo.InvariantCulture) : (int?)null;
                baseName = (dataTypeName.Substring(0, open) + dataTypeName.Substring(close + 1)).Trim();
            }

            switch (baseName)
            {
                case "integer":
                case "oid":
                    info.Type = SqlDbType.Int;
                    break;
                case "bigint":
                    info.Type = SqlDbType.BigInt;
                    break;
                case "smallint":
                    info.Type = SqlDbType.SmallInt;
                    break;
                case "boolean":
                    info.Type = SqlDbType.Bit;
                    break;
                case "numeric":
                    info.Type = SqlDbType.Decimal;
                    info.Precision = (byte)Math.Min(first ?? 38, 38);
                    info.Scale = (byte)(second ?? (first.HasValue ? 0 : 255));
                    break;
                case "double precision":
                    info.Type = SqlDbType.Float;
                    break;
                case "real":
                    info.Type = SqlDbType.Real;
                    break;
                case "bytea":
                    info.Type = SqlDbType.VarBinary;
                    info.Size = -1;
                    break;
                case "uuid":
                    info.Type = SqlDbType.UniqueIdentifier;
                    break;
                case "timestamp without time zone":
                    info.Type = first == 3 ? SqlDbType.DateTime : SqlDbType.DateTime2;
                    info.Scale = 7;
                    break;
                case "timestamp with time zone":
                    info.Type = SqlDbType.DateTimeOffset;
                    info.Scale = 7;
                    break;
                case "date":
                    info.Type = SqlDbType.Date;
                    break;
                case "time without time zone":
                case "interval":
                    info.Type = SqlDbType.Time;
                    info.Scale = 7;
                    break;
                case "character varying":
                    info.Type = SqlDbType.NVarChar;
                    info.Size = first.HasValue && first.Value <= 4000 ? first.Value * 2 : -1;
                    break;
                case "character":
                    info.Type = SqlDbType.NChar;
                    info.Size = (first ?? 1) * 2;
                    break;
                case "\"char\"":
                    info.Type = SqlDbType.NChar;
                    info.Size = 2;
                    break;
                case "name":
                    info.Type = SqlDbType.NVarChar;
                    info.Size = 256;
                    break;
                default:
                    info.Type = SqlDbType.NVarChar;
                    info.Size = -1;
                    break;
            }

            return info;
        }

        /// <summary>Reads a value of a result column as the type <see cref="FromPostgres"/> gave it.</summary>
        public static object ReadValue(NpgsqlDataReader reader, int ordinal, ColumnInfo info)
        {
            if (reader.IsDBNull(ordinal))
            {
                return DBNull.Value;
            }

            switch (info.Type)
            {
                case SqlDbType.DateTimeOffset:
                    return reader.GetFieldValue<DateTimeOffset>(ordinal);
                case SqlDbType.Time:
                    return reader.GetFieldValue<TimeSpan>(ordinal);
                case SqlDbType.Date:
                case SqlDbType.DateTime:
                case SqlDbType.DateTime2:
                    return reader.GetFieldValue<DateTime>(ordinal);
                case SqlDbType.Int:
                    var intValue = reader.GetValue(ordinal);
                    return intValue is uint u ? unchecked((int)u) : Convert.ToInt32(intValue, CultureInfo.InvariantCulture);
                case SqlDbType.NChar:
                case SqlDbType.NVarChar:
                    var value = reader.GetValue(ordinal);
                    return value is string ? value : Convert.ToString(value, CultureInfo.InvariantCulture);
                default:
                    return reader.GetValue(ordinal);
            }
        }

        /// <summary>Fixes the scale of decimal columns of unbounded numeric type from their values.</summary>
        public static void FixDecimalScale(ResultSet result)
        {
            for (int i = 0; i < result.Columns.Count; i++)
            {
                var column = result.Columns[i];
                if (column.Type == SqlDbType.Decimal && column.Scale == 255)
                {
                    // SQL Server sets a result's decimal scale from the types in the expression.
                    // This stub takes the largest scale among the returned values, capped at 18.
                    // For example, values 1.5 and 2.125 give scale 3, and no rows give 0.
                    column.Scale = (byte)Math.Min(result.Rows.Select(row => row[i] is decimal d ? (decimal.GetBits(d)[3] >> 16) & 0xFF : 0).DefaultIfEmpty(0).Max(), 18);
                }
            }
        }
    }
}
