// Stand-in for SQL Server (see README): the data types of TDS 7.4, their TYPE_INFO and their values,
// both ways: results and output parameters to the client, RPC parameters and table-valued parameters from it.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;

namespace SqlServer.Tds
{
    /// <summary>The TYPE_INFO of a value the client sent, as far as reading its value needs it.</summary>
    public sealed class TdsTypeInfo
    {
        public byte Type { get; set; }

        /// <summary>The length the type gives (1, 2, 4 or 8 bytes for fixed types, the maximum for variable ones).</summary>
        public int Length { get; set; }

        public byte Precision { get; set; }

        public byte Scale { get; set; }

        public bool Plp { get; set; }

        public byte[] Collation { get; set; }

        /// <summary>For a table-valued parameter: schema.name of its type.</summary>
        public string TypeName { get; set; }
    }

    /// <summary>Encodes and decodes the TDS data types.</summary>
    public static class TdsTypes
    {
        // TDS type tokens.
        public const byte Null = 0x1F, Int1 = 0x30, Bit = 0x32, Int2 = 0x34, Int4 = 0x38, DateTim4 = 0x3A, Flt4 = 0x3B, Money = 0x3C,
            DateTime = 0x3D, Flt8 = 0x3E, Money4 = 0x7A, Int8 = 0x7F, Guid = 0x24, IntN = 0x26, Decimal = 0x37, Numeric = 0x3F,
            BitN = 0x68, DecimalN = 0x6A, NumericN = 0x6C, FltN = 0x6D, MoneyN = 0x6E, DateTimeN = 0x6F, Date = 0x28, Time = 0x29,
            DateTime2 = 0x2A, DateTimeOffset = 0x2B, Char = 0x2F, VarChar = 0x27, Binary = 0x2D, VarBinary = 0x25,
            BigVarBinary = 0xA5, BigVarChar = 0xA7, BigBinary = 0xAD, BigChar = 0xAF, NVarChar = 0xE7, NChar = 0xEF,
            Xml = 0xF1, Udt = 0xF0, Text = 0x23, Image = 0x22, NText = 0x63, Variant = 0x62, Tvp = 0xF3;

        /// <summary>SQL_Latin1_General_CP1_CI_AS, the server's collation: code page 1252.</summary>
        public static readonly byte[] DefaultCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private static readonly DateTime _Epoch1900 = new DateTime(1900, 1, 1);

        static TdsTypes()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Ansi = Encoding.GetEncoding(1252);
        }

        /// <summary>The encoding of varchar, char and text values.</summary>
        public static Encoding Ansi { get; }

        // ---------------------------------------------------------------- server to client

        private static bool IsVariableText(SqlDbType type) =>
            type == SqlDbType.NVarChar || type == SqlDbType.VarChar || type == SqlDbType.VarBinary ||
            type == SqlDbType.NChar || type == SqlDbType.Char || type == SqlDbType.Binary;

        /// <summary>The fixed-length token of a type, which the client expects (and reads without a length) for a NOT NULL column; 0 for none.</summary>
        private static byte FixedToken(SqlDbType type)
        {
            switch (type)
            {
                case SqlDbType.BigInt:
                    return Int8;
                case SqlDbType.Int:
                    return Int4;
                case SqlDbType.SmallInt:
                    return Int2;
                case SqlDbType.TinyInt:
                    return Int1;
                case SqlDbType.Bit:
                    return Bit;
                case SqlDbType.Float:
                    return Flt8;
                case SqlDbType.Real:
                    return Flt4;
                case SqlDbType.Money:
                    return Money;
                case SqlDbType.SmallMoney:
                    return Money4;
                case SqlDbType.DateTime:
                    return DateTime;
                case SqlDbType.SmallDateTime:
                    return DateTim4;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// The column as it is sent: nullable when a value is null, sizes that are missing or too small for the values become max, the legacy
        /// long types become their max types, a decimal without precision gets 38 and the largest scale of its values,
        /// and the time types without precision and scale get scale 7.
        /// </summary>
        public static ColumnInfo Prepare(ColumnInfo column, IEnumerable<object> values)
        {
            var result = new ColumnInfo
            {
                Name = column.Name ?? string.Empty,
                Type = column.Type,
                Size = column.Size,
                Precision = column.Precision,
                Scale = column.Scale,
                Nullable = column.Nullable,
                Identity = column.Identity,
            };
            if (!result.Nullable && values.Any(v => v == null || v is DBNull))
                result.Nullable = true;
            switch (result.Type)
            {
                // SQL Server sends text, ntext and image columns with their own TDS tokens and a
                // text pointer. This stub sends them as varchar(max), nvarchar(max) and
                // varbinary(max), so the client sees the max types instead.
                case SqlDbType.Text:
                    result.Type = SqlDbType.VarChar;
                    result.Size = -1;
                    break;
                case SqlDbType.NText:
                    result.Type = SqlDbType.NVarChar;
                    result.Size = -1;
                    break;
                case SqlDbType.Image:
                    result.Type = SqlDbType.VarBinary;
                    result.Size = -1;
                    break;
                case SqlDbType.Timestamp:
                    result.Size = 8;
                    break;
                case SqlDbType.Decimal:
                    if (result.Precision == 0)
                    {
                        result.Precision = 38;
                        result.Scale = (byte)values.Where(v => v != null && !(v is DBNull))
                            .Select(v => (int)((decimal.GetBits(ToDecimal(v))[3] >> 16) & 0xFF)).DefaultIfEmpty(result.Scale).Max();
                    }
                    break;
                case SqlDbType.DateTime2:
                case SqlDbType.Time:
                case SqlDbType.DateTimeOffset:
                    if (result.Precision == 0 && result.Scale == 0)
                        result.Scale = 7;
                    result.Scale = Math.Min(result.Scale, (byte)7);
                    break;
            }
            if (IsVariableText(result.Type))
            {
                if (result.Size <= 0 || result.Size > 8000)
                    result.Size = -1;
                else if (values.Any(v => v != null && !(v is DBNull) && EncodeBytes(result.Type, v).Length > result.Size))
                {
                    // A value longer than the declared size: sent as the max type.
                    if (result.Type == SqlDbType.NChar)
                        result.Type = SqlDbType.NVarChar;
                    else if (result.Type == SqlDbType.Char)
                        result.Type = SqlDbType.VarChar;
                    else if (result.Type == SqlDbType.Binary)
                        result.Type = SqlDbType.VarBinary;
                    result.Size = -1;
                }
                if (result.Size == -1 && (result.Type == SqlDbType.NChar || result.Type == SqlDbType.Char || result.Type == SqlDbType.Binary))
                    result.Type = result.Type == SqlDbType.NChar ? SqlDbType.NVarChar : result.Type == SqlDbType.Char ? SqlDbType.VarChar : SqlDbType.VarBinary;
            }
            return result;
        }

        /// <summary>UserType, Flags and TYPE_INFO of a column of COLMETADATA or of a RETURNVALUE.</summary>
        public static void WriteColumnType(TdsWriter writer, ColumnInfo column)
        {
            writer.Int32(column.Type == SqlDbType.Timestamp ? 0x50 : 0);
            var flags = 0x08; // updatability unknown
            if (column.Nullable)
                flags |= 0x01;
            if (column.Identity)
                flags |= 0x10;
            writer.UInt16(flags);
            WriteTypeInfo(writer, column);
        }

        /// <summary>The TYPE_INFO of a prepared column.</summary>
        public static void WriteTypeInfo(TdsWriter writer, ColumnInfo column)
        {
            if (!column.Nullable && FixedToken(column.Type) != 0)
            {
                writer.Byte(FixedToken(column.Type));
                return;
            }
            switch (column.Type)
            {
                case SqlDbType.BigInt:
                    writer.Byte(IntN);
                    writer.Byte(8);
                    break;
                case SqlDbType.Int:
                    writer.Byte(IntN);
                    writer.Byte(4);
                    break;
                case SqlDbType.SmallInt:
                    writer.Byte(IntN);
                    writer.Byte(2);
                    break;
                case SqlDbType.TinyInt:
                    writer.Byte(IntN);
                    writer.Byte(1);
                    break;
                case SqlDbType.Bit:
                    writer.Byte(BitN);
                    writer.Byte(1);
                    break;
                case SqlDbType.Decimal:
                    writer.Byte(DecimalN);
                    // The length byte here is always 17, and EncodeDecimal always writes 17 bytes.
                    // SQL Server sends 5, 9, 13 or 17 depending on the precision (1–9, 10–19,
                    // 20–28, 29–38).
                    writer.Byte(17);
                    writer.Byte(column.Precision);
                    writer.Byte(column.Scale);
                    break;
                case SqlDbType.Float:
                    writer.Byte(FltN);
                    writer.Byte(8);
                    break;
                case SqlDbType.Real:
                    writer.Byte(FltN);
                    writer.Byte(4);
                    break;
                case SqlDbType.Money:
                    writer.Byte(MoneyN);
                    writer.Byte(8);
                    break;
                case SqlDbType.SmallMoney:
                    writer.Byte(MoneyN);
                    writer.Byte(4);
                    break;
                case SqlDbType.DateTime:
                    writer.Byte(DateTimeN);
                    writer.Byte(8);
                    break;
                case SqlDbType.SmallDateTime:
                    writer.Byte(DateTimeN);
                    writer.Byte(4);
                    break;
                case SqlDbType.Date:
                    writer.Byte(Date);
                    break;
                case SqlDbType.Time:
                    writer.Byte(Time);
                    writer.Byte(column.Scale);
                    break;
                case SqlDbType.DateTime2:
                    writer.Byte(DateTime2);
                    writer.Byte(column.Scale);
                    break;
                case SqlDbType.DateTimeOffset:
                    writer.Byte(DateTimeOffset);
                    writer.Byte(column.Scale);
                    break;
                case SqlDbType.UniqueIdentifier:
                    writer.Byte(Guid);
                    writer.Byte(16);
                    break;
                case SqlDbType.NVarChar:
                case SqlDbType.NChar:
                case SqlDbType.VarChar:
                case SqlDbType.Char:
                    writer.Byte(column.Type == SqlDbType.NVarChar ? NVarChar : column.Type == SqlDbType.NChar ? NChar : column.Type == SqlDbType.VarChar ? BigVarChar : BigChar);
                    writer.UInt16(column.Size == -1 ? 0xFFFF : column.Size);
                    // Every character column gets DefaultCollation in this stub. SQL Server sends
                    // the collation of the column or expression.
                    writer.Bytes(DefaultCollation);
                    break;
                case SqlDbType.VarBinary:
                case SqlDbType.Binary:
                case SqlDbType.Timestamp:
                    writer.Byte(column.Type == SqlDbType.VarBinary ? BigVarBinary : BigBinary);
                    writer.UInt16(column.Size == -1 ? 0xFFFF : column.Size);
                    break;
                case SqlDbType.Xml:
                    writer.Byte(Xml);
                    writer.Byte(0);
                    break;
                case SqlDbType.Variant:
                    writer.Byte(Variant);
                    writer.Int32(8009);
                    break;
                default:
                    throw new NotSupportedException($"The column type {column.Type} is not supported.");
            }
        }

        /// <summary>A value of a prepared column, in the form its TYPE_INFO gives.</summary>
        public static void WriteValue(TdsWriter writer, ColumnInfo column, object value)
        {
            var isNull = value == null || value is DBNull;
            switch (column.Type)
            {
                case SqlDbType.BigInt:
                case SqlDbType.Int:
                case SqlDbType.SmallInt:
                case SqlDbType.TinyInt:
                case SqlDbType.Bit:
                case SqlDbType.Float:
                case SqlDbType.Real:
                case SqlDbType.Money:
                case SqlDbType.SmallMoney:
                case SqlDbType.DateTime:
                case SqlDbType.SmallDateTime:
                case SqlDbType.Date:
                case SqlDbType.Time:
                case SqlDbType.DateTime2:
                case SqlDbType.DateTimeOffset:
                case SqlDbType.UniqueIdentifier:
                case SqlDbType.Decimal:
                    if (isNull)
                    {
                        writer.Byte(0);
                        return;
                    }
                    var data = EncodeFixed(column.Type, column.Scale, value);
                    if (!column.Nullable && FixedToken(column.Type) != 0)
                    {
                        writer.Bytes(data);
                        return;
                    }
                    writer.Byte((byte)data.Length);
                    writer.Bytes(data);
                    return;
                case SqlDbType.Xml:
                    writer.Plp(isNull ? null : Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture)));
                    return;
                case SqlDbType.Variant:
                    WriteVariant(writer, isNull ? null : value);
                    return;
                default:
                    // Char and nchar values are sent as they are, without padding to the column's
                    // size. SQL Server returns a char(n) or nchar(n) value padded with spaces to n
                    // characters.
                    var bytes = isNull ? null : EncodeBytes(column.Type, value);
                    if (column.Size == -1)
                        writer.Plp(bytes);
                    else if (bytes == null)
                        writer.UInt16(0xFFFF);
                    else
                    {
                        writer.UInt16(bytes.Length);
                        writer.Bytes(bytes);
                    }
                    return;
            }
        }

        /// <summary>The bytes of a character or binary value.</summary>
        public static byte[] EncodeBytes(SqlDbType type, object value)
        {
            switch (type)
            {
                case SqlDbType.NVarChar:
                case SqlDbType.NChar:
                case SqlDbType.NText:
                case SqlDbType.Xml:
                    return Encoding.Unicode.GetBytes(ToText(value));
                case SqlDbType.VarChar:
                case SqlDbType.Char:
                case SqlDbType.Text:
                    return Ansi.GetBytes(ToText(value));
                default:
                    return ToBinary(value);
            }
        }

        private static string ToText(object value)
        {
            switch (value)
            {
                case string text:
                    return text;
                case char[] chars:
                    return new string(chars);
                case byte[] bytes:
                    return Encoding.Unicode.GetString(bytes);
                case DateTime dateTime:
                    return dateTime.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture);
                case bool flag:
                    return flag ? "1" : "0";
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        private static byte[] ToBinary(object value)
        {
            switch (value)
            {
                case byte[] bytes:
                    return bytes;
                case System.Guid guid:
                    return guid.ToByteArray();
                case long number:
                    return BitConverter.GetBytes(number).Reverse().ToArray();
                case string text:
                    return Encoding.Unicode.GetBytes(text);
                default:
                    throw new InvalidCastException($"A {value.GetType().Name} is not binary data.");
            }
        }

        private static decimal ToDecimal(object value) => Convert.ToDecimal(value, CultureInfo.InvariantCulture);

        private static DateTime ToDateTime(object value)
        {
            switch (value)
            {
                case DateTime dateTime:
                    return dateTime;
                case DateTimeOffset offset:
                    return offset.DateTime;
                case DateOnly date:
                    return date.ToDateTime(TimeOnly.MinValue);
                default:
                    return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
            }
        }

        private static DateTimeOffset ToDateTimeOffset(object value)
        {
            switch (value)
            {
                case DateTimeOffset offset:
                    return offset;
                case DateOnly date:
                    return new DateTimeOffset(date.ToDateTime(TimeOnly.MinValue), TimeSpan.Zero);
                case DateTime dateTime:
                    return dateTime.Kind == DateTimeKind.Local ? new DateTimeOffset(dateTime) : new DateTimeOffset(System.DateTime.SpecifyKind(dateTime, DateTimeKind.Unspecified), TimeSpan.Zero);
                default:
                    return System.DateTimeOffset.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            }
        }

        private static TimeSpan ToTime(object value)
        {
            switch (value)
            {
                case TimeSpan time:
                    return time;
                case DateTime dateTime:
                    return dateTime.TimeOfDay;
                case TimeOnly time:
                    return time.ToTimeSpan();
                default:
                    return TimeSpan.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            }
        }

        private static System.Guid ToGuid(object value)
        {
            switch (value)
            {
                case System.Guid guid:
                    return guid;
                case byte[] bytes:
                    return new System.Guid(bytes);
                default:
                    return System.Guid.Parse(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }

        private static int TimeLength(byte scale) => scale <= 2 ? 3 : scale <= 4 ? 4 : 5;

        private static byte[] EncodeTime(TimeSpan time, byte scale)
        {
            var ticks = time.Ticks % TimeSpan.TicksPerDay;
            var value = ticks / (long)Math.Pow(10, 7 - scale);
            return BitConverter.GetBytes(value).Take(TimeLength(scale)).ToArray();
        }

        private static byte[] EncodeDate(DateTime date)
        {
            var days = (int)(date.Date - System.DateTime.MinValue).TotalDays;
            return new[] { (byte)days, (byte)(days >> 8), (byte)(days >> 16) };
        }

        /// <summary>The data of a fixed-size value (after its length byte).</summary>
        private static byte[] EncodeFixed(SqlDbType type, byte scale, object value)
        {
            switch (type)
            {
                case SqlDbType.BigInt:
                    return BitConverter.GetBytes(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                case SqlDbType.Int:
                    return BitConverter.GetBytes(Convert.ToInt32(value, CultureInfo.InvariantCulture));
                case SqlDbType.SmallInt:
                    return BitConverter.GetBytes(Convert.ToInt16(value, CultureInfo.InvariantCulture));
                case SqlDbType.TinyInt:
                    return new[] { Convert.ToByte(value, CultureInfo.InvariantCulture) };
                case SqlDbType.Bit:
                    return new[] { (byte)(Convert.ToBoolean(value, CultureInfo.InvariantCulture) ? 1 : 0) };
                case SqlDbType.Float:
                    return BitConverter.GetBytes(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                case SqlDbType.Real:
                    return BitConverter.GetBytes(Convert.ToSingle(value, CultureInfo.InvariantCulture));
                case SqlDbType.Money:
                {
                    var money = (long)Math.Round(ToDecimal(value) * 10000m);
                    return BitConverter.GetBytes((int)(money >> 32)).Concat(BitConverter.GetBytes((int)money)).ToArray();
                }
                case SqlDbType.SmallMoney:
                    return BitConverter.GetBytes((int)Math.Round(ToDecimal(value) * 10000m));
                case SqlDbType.DateTime:
                {
                    var dateTime = ToDateTime(value);
                    var days = (int)(dateTime.Date - _Epoch1900).TotalDays;
                    var ticks = (long)Math.Round(dateTime.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                    if (ticks >= 300L * 86400)
                    {
                        days++;
                        ticks = 0;
                    }
                    return BitConverter.GetBytes(days).Concat(BitConverter.GetBytes((int)ticks)).ToArray();
                }
                case SqlDbType.SmallDateTime:
                {
                    var dateTime = ToDateTime(value);
                    var minutes = (int)Math.Round(dateTime.TimeOfDay.TotalMinutes);
                    var days = (int)(dateTime.Date - _Epoch1900).TotalDays;
                    if (minutes >= 1440)
                    {
                        days++;
                        minutes = 0;
                    }
                    return BitConverter.GetBytes((ushort)days).Concat(BitConverter.GetBytes((ushort)minutes)).ToArray();
                }
                case SqlDbType.Date:
                    return EncodeDate(ToDateTime(value));
                case SqlDbType.Time:
                    return EncodeTime(ToTime(value), scale);
                case SqlDbType.DateTime2:
                {
                    var dateTime = ToDateTime(value);
                    return EncodeTime(dateTime.TimeOfDay, scale).Concat(EncodeDate(dateTime)).ToArray();
                }
                case SqlDbType.DateTimeOffset:
                {
                    var offset = ToDateTimeOffset(value);
                    var utc = offset.UtcDateTime;
                    return EncodeTime(utc.TimeOfDay, scale).Concat(EncodeDate(utc)).Concat(BitConverter.GetBytes((short)offset.Offset.TotalMinutes)).ToArray();
                }
                case SqlDbType.UniqueIdentifier:
                    return ToGuid(value).ToByteArray();
                case SqlDbType.Decimal:
                    return EncodeDecimal(ToDecimal(value), scale);
                default:
                    throw new NotSupportedException($"The column type {type} is not supported.");
            }
        }

        /// <summary>A decimal as TDS sends it: the sign (1 positive), then the value times 10^scale in 16 bytes.</summary>
        private static byte[] EncodeDecimal(decimal value, byte scale)
        {
            value = Math.Round(value, Math.Min((int)scale, 28), MidpointRounding.AwayFromZero);
            var bits = decimal.GetBits(value);
            var valueScale = (bits[3] >> 16) & 0xFF;
            var mantissa = ((BigInteger)(uint)bits[2] << 64) | ((BigInteger)(uint)bits[1] << 32) | (uint)bits[0];
            if (valueScale < scale)
                mantissa *= BigInteger.Pow(10, scale - valueScale);
            else if (valueScale > scale)
                mantissa /= BigInteger.Pow(10, valueScale - scale);
            var result = new byte[17];
            result[0] = (byte)(value < 0 ? 0 : 1);
            var magnitude = mantissa.ToByteArray(isUnsigned: true, isBigEndian: false);
            Buffer.BlockCopy(magnitude, 0, result, 1, Math.Min(16, magnitude.Length));
            return result;
        }

        /// <summary>A sql_variant value: its base type, properties and data after a four-byte length.</summary>
        private static void WriteVariant(TdsWriter writer, object value)
        {
            if (value == null)
            {
                writer.Int32(0);
                return;
            }
            byte baseType;
            byte[] properties = Array.Empty<byte>();
            byte[] data;
            switch (value)
            {
                case int number:
                    baseType = Int4;
                    data = BitConverter.GetBytes(number);
                    break;
                case long number:
                    baseType = Int8;
                    data = BitConverter.GetBytes(number);
                    break;
                case short number:
                    baseType = Int2;
                    data = BitConverter.GetBytes(number);
                    break;
                case byte number:
                    baseType = Int1;
                    data = new[] { number };
                    break;
                case bool flag:
                    baseType = Bit;
                    data = new[] { (byte)(flag ? 1 : 0) };
                    break;
                case double number:
                    baseType = Flt8;
                    data = BitConverter.GetBytes(number);
                    break;
                case float number:
                    baseType = Flt4;
                    data = BitConverter.GetBytes(number);
                    break;
                case decimal number:
                {
                    var scale = (byte)((decimal.GetBits(number)[3] >> 16) & 0xFF);
                    baseType = NumericN;
                    properties = new byte[] { 38, scale };
                    data = EncodeDecimal(number, scale);
                    break;
                }
                case DateTime dateTime:
                    baseType = DateTime;
                    data = EncodeFixed(SqlDbType.DateTime, 0, dateTime);
                    break;
                case DateTimeOffset offset:
                    baseType = DateTimeOffset;
                    properties = new byte[] { 7 };
                    data = EncodeFixed(SqlDbType.DateTimeOffset, 7, offset);
                    break;
                case TimeSpan time:
                    baseType = Time;
                    properties = new byte[] { 7 };
                    data = EncodeFixed(SqlDbType.Time, 7, time);
                    break;
                case System.Guid guid:
                    baseType = Guid;
                    data = guid.ToByteArray();
                    break;
                case byte[] bytes:
                    baseType = BigVarBinary;
                    properties = BitConverter.GetBytes((ushort)8000);
                    data = bytes;
                    break;
                default:
                    baseType = NVarChar;
                    properties = DefaultCollation.Concat(BitConverter.GetBytes((ushort)8000)).ToArray();
                    data = Encoding.Unicode.GetBytes(ToText(value));
                    break;
            }
            writer.Int32(2 + properties.Length + data.Length);
            writer.Byte(baseType);
            writer.Byte((byte)properties.Length);
            writer.Bytes(properties);
            writer.Bytes(data);
        }

        // ---------------------------------------------------------------- client to server

        /// <summary>Reads a TYPE_INFO (the type token first).</summary>
        public static TdsTypeInfo ReadTypeInfo(TdsReader reader)
        {
            var info = new TdsTypeInfo { Type = reader.Byte() };
            switch (info.Type)
            {
                case Null:
                    break;
                case Int1:
                case Bit:
                    info.Length = 1;
                    break;
                case Int2:
                    info.Length = 2;
                    break;
                case Int4:
                case DateTim4:
                case Flt4:
                case Money4:
                    info.Length = 4;
                    break;
                case Money:
                case DateTime:
                case Flt8:
                case Int8:
                    info.Length = 8;
                    break;
                case Guid:
                case IntN:
                case BitN:
                case FltN:
                case MoneyN:
                case DateTimeN:
                case Char:
                case VarChar:
                case Binary:
                case VarBinary:
                    info.Length = reader.Byte();
                    break;
                case Decimal:
                case Numeric:
                case DecimalN:
                case NumericN:
                    info.Length = reader.Byte();
                    info.Precision = reader.Byte();
                    info.Scale = reader.Byte();
                    break;
                case Date:
                    break;
                case Time:
                case DateTime2:
                case DateTimeOffset:
                    info.Scale = reader.Byte();
                    break;
                case BigVarBinary:
                case BigBinary:
                    info.Length = reader.UInt16();
                    info.Plp = info.Length == 0xFFFF;
                    break;
                case BigVarChar:
                case BigChar:
                case NVarChar:
                case NChar:
                    info.Length = reader.UInt16();
                    info.Plp = info.Length == 0xFFFF;
                    info.Collation = reader.Bytes(5);
                    break;
                case Image:
                    info.Length = reader.Int32();
                    break;
                case Text:
                case NText:
                    info.Length = reader.Int32();
                    info.Collation = reader.Bytes(5);
                    break;
                case Xml:
                    info.Plp = true;
                    // The database, schema and XML schema collection names are read past and
                    // dropped. A typed xml parameter is therefore not checked against its schema
                    // collection, unlike in SQL Server.
                    if (reader.Byte() != 0)
                    {
                        reader.BVarChar();
                        reader.BVarChar();
                        reader.UsVarChar();
                    }
                    break;
                case Variant:
                    info.Length = reader.Int32();
                    break;
                case Tvp:
                {
                    reader.BVarChar();
                    var schema = reader.BVarChar();
                    var name = reader.BVarChar();
                    info.TypeName = string.IsNullOrEmpty(schema) ? name : schema + "." + name;
                    break;
                }
                default:
                    throw new NotSupportedException($"The TDS data type 0x{info.Type:X2} is not supported.");
            }
            return info;
        }

        /// <summary>The column a TYPE_INFO describes, in SQL Server's terms.</summary>
        public static ColumnInfo ToColumnInfo(TdsTypeInfo info, string name = null)
        {
            var column = new ColumnInfo { Name = name, Precision = info.Precision, Scale = info.Scale };
            switch (info.Type)
            {
                case Int1:
                    column.Type = SqlDbType.TinyInt;
                    break;
                case Int2:
                    column.Type = SqlDbType.SmallInt;
                    break;
                case Int4:
                    column.Type = SqlDbType.Int;
                    break;
                case Int8:
                    column.Type = SqlDbType.BigInt;
                    break;
                case IntN:
                    column.Type = info.Length == 1 ? SqlDbType.TinyInt : info.Length == 2 ? SqlDbType.SmallInt : info.Length == 4 ? SqlDbType.Int : SqlDbType.BigInt;
                    break;
                case Bit:
                case BitN:
                    column.Type = SqlDbType.Bit;
                    break;
                case Flt4:
                    column.Type = SqlDbType.Real;
                    break;
                case Flt8:
                    column.Type = SqlDbType.Float;
                    break;
                case FltN:
                    column.Type = info.Length == 4 ? SqlDbType.Real : SqlDbType.Float;
                    break;
                case Money4:
                    column.Type = SqlDbType.SmallMoney;
                    break;
                case Money:
                    column.Type = SqlDbType.Money;
                    break;
                case MoneyN:
                    column.Type = info.Length == 4 ? SqlDbType.SmallMoney : SqlDbType.Money;
                    break;
                case DateTim4:
                    column.Type = SqlDbType.SmallDateTime;
                    break;
                case DateTime:
                    column.Type = SqlDbType.DateTime;
                    break;
                case DateTimeN:
                    column.Type = info.Length == 4 ? SqlDbType.SmallDateTime : SqlDbType.DateTime;
                    break;
                case Decimal:
                case Numeric:
                case DecimalN:
                case NumericN:
                    column.Type = SqlDbType.Decimal;
                    break;
                case Guid:
                    column.Type = SqlDbType.UniqueIdentifier;
                    break;
                case Date:
                    column.Type = SqlDbType.Date;
                    break;
                case Time:
                    column.Type = SqlDbType.Time;
                    break;
                case DateTime2:
                    column.Type = SqlDbType.DateTime2;
                    break;
                case DateTimeOffset:
                    column.Type = SqlDbType.DateTimeOffset;
                    break;
                case BigVarBinary:
                case VarBinary:
                    column.Type = SqlDbType.VarBinary;
                    break;
                case BigBinary:
                case Binary:
                    column.Type = SqlDbType.Binary;
                    break;
                case BigVarChar:
                case VarChar:
                    column.Type = SqlDbType.VarChar;
                    break;
                case BigChar:
                case Char:
                    column.Type = SqlDbType.Char;
                    break;
                case NVarChar:
                    column.Type = SqlDbType.NVarChar;
                    break;
                case NChar:
                    column.Type = SqlDbType.NChar;
                    break;
                case Text:
                    column.Type = SqlDbType.Text;
                    break;
                case NText:
                    column.Type = SqlDbType.NText;
                    break;
                case Image:
                    column.Type = SqlDbType.Image;
                    break;
                case Xml:
                    column.Type = SqlDbType.Xml;
                    break;
                case Variant:
                    column.Type = SqlDbType.Variant;
                    break;
                case Tvp:
                    column.Type = SqlDbType.Structured;
                    break;
                default:
                    column.Type = SqlDbType.Variant;
                    break;
            }
            switch (info.Type)
            {
                case BigVarBinary:
                case BigBinary:
                case BigVarChar:
                case BigChar:
                case NVarChar:
                case NChar:
                case VarChar:
                case Char:
                case VarBinary:
                case Binary:
                    column.Size = info.Plp ? -1 : info.Length;
                    break;
                case Text:
                case NText:
                case Image:
                case Xml:
                    column.Size = -1;
                    break;
            }
            return column;
        }

        /// <summary>Reads a value of the given TYPE_INFO; null is <see cref="DBNull.Value"/>.</summary>
        public static object ReadValue(TdsReader reader, TdsTypeInfo info)
        {
            switch (info.Type)
            {
                case Null:
                    return DBNull.Value;
                case Int1:
                case Bit:
                case Int2:
                case Int4:
                case DateTim4:
                case Flt4:
                case Money4:
                case Money:
                case DateTime:
                case Flt8:
                case Int8:
                    return DecodeFixed(info.Type, info.Length, info.Scale, reader.Bytes(info.Length));
                case Guid:
                case IntN:
                case BitN:
                case FltN:
                case MoneyN:
                case DateTimeN:
                case Decimal:
                case Numeric:
                case DecimalN:
                case NumericN:
                case Date:
                case Time:
                case DateTime2:
                case DateTimeOffset:
                {
                    var length = reader.Byte();
                    return length == 0 ? DBNull.Value : DecodeFixed(info.Type, length, info.Scale, reader.Bytes(length));
                }
                case Char:
                case VarChar:
                case Binary:
                case VarBinary:
                {
                    var length = reader.Byte();
                    return length == 0xFF ? DBNull.Value : DecodeBytes(info, reader.Bytes(length));
                }
                case BigVarBinary:
                case BigBinary:
                case BigVarChar:
                case BigChar:
                case NVarChar:
                case NChar:
                    if (info.Plp)
                    {
                        var plp = reader.Plp();
                        return plp == null ? DBNull.Value : DecodeBytes(info, plp);
                    }
                    else
                    {
                        var length = reader.UInt16();
                        return length == 0xFFFF ? DBNull.Value : DecodeBytes(info, reader.Bytes(length));
                    }
                case Text:
                case NText:
                case Image:
                {
                    var length = reader.Int32();
                    return length == -1 ? DBNull.Value : DecodeBytes(info, reader.Bytes(length));
                }
                case Xml:
                {
                    var plp = reader.Plp();
                    if (plp == null)
                        return DBNull.Value;
                    var text = Encoding.Unicode.GetString(plp);
                    return text.Length > 0 && text[0] == '\uFEFF' ? text.Substring(1) : text;
                }
                case Variant:
                    return ReadVariant(reader);
                case Tvp:
                    return ReadTable(reader, info);
                default:
                    throw new NotSupportedException($"The TDS data type 0x{info.Type:X2} is not supported.");
            }
        }

        private static object DecodeBytes(TdsTypeInfo info, byte[] data)
        {
            switch (info.Type)
            {
                case NVarChar:
                case NChar:
                case NText:
                    return Encoding.Unicode.GetString(data);
                // Varchar, char and text data are always decoded with code page 1252, and the
                // collation read into TdsTypeInfo.Collation is not consulted. SQL Server converts
                // such data by the code page of that collation.
                case BigVarChar:
                case BigChar:
                case VarChar:
                case Char:
                case Text:
                    return Ansi.GetString(data);
                default:
                    return data;
            }
        }

        private static DateTime DecodeDate(byte[] data, int offset) =>
            System.DateTime.MinValue.AddDays(data[offset] | (data[offset + 1] << 8) | (data[offset + 2] << 16));

        private static TimeSpan DecodeTime(byte[] data, int length, byte scale)
        {
            long value = 0;
            for (var i = length - 1; i >= 0; i--)
                value = (value << 8) | data[i];
            return TimeSpan.FromTicks(value * (long)Math.Pow(10, 7 - scale));
        }

        private static object DecodeFixed(byte type, int length, byte scale, byte[] data)
        {
            switch (type)
            {
                case Int1:
                    return data[0];
                case Int2:
                    return BitConverter.ToInt16(data, 0);
                case Int4:
                    return BitConverter.ToInt32(data, 0);
                case Int8:
                    return BitConverter.ToInt64(data, 0);
                case IntN:
                    return length == 1 ? data[0] : length == 2 ? BitConverter.ToInt16(data, 0) : length == 4 ? (object)BitConverter.ToInt32(data, 0) : BitConverter.ToInt64(data, 0);
                case Bit:
                case BitN:
                    return data[0] != 0;
                case Flt4:
                    return BitConverter.ToSingle(data, 0);
                case Flt8:
                    return BitConverter.ToDouble(data, 0);
                case FltN:
                    return length == 4 ? (object)BitConverter.ToSingle(data, 0) : BitConverter.ToDouble(data, 0);
                case Money4:
                    return BitConverter.ToInt32(data, 0) / 10000m;
                case Money:
                    return (((long)BitConverter.ToInt32(data, 0) << 32) | BitConverter.ToUInt32(data, 4)) / 10000m;
                case MoneyN:
                    return length == 4 ? DecodeFixed(Money4, 4, 0, data) : DecodeFixed(Money, 8, 0, data);
                case DateTim4:
                    return _Epoch1900.AddDays(BitConverter.ToUInt16(data, 0)).AddMinutes(BitConverter.ToUInt16(data, 2));
                case DateTime:
                    return _Epoch1900.AddDays(BitConverter.ToInt32(data, 0)).AddTicks((long)Math.Round(BitConverter.ToUInt32(data, 4) * (TimeSpan.TicksPerSecond / 300.0)));
                case DateTimeN:
                    return length == 4 ? DecodeFixed(DateTim4, 4, 0, data) : DecodeFixed(DateTime, 8, 0, data);
                case Guid:
                    return new System.Guid(data);
                case Date:
                    return DecodeDate(data, 0);
                case Time:
                    return DecodeTime(data, length, scale);
                case DateTime2:
                    return DecodeDate(data, length - 3).Add(DecodeTime(data, length - 3, scale));
                case DateTimeOffset:
                {
                    var utc = DecodeDate(data, length - 5).Add(DecodeTime(data, length - 5, scale));
                    var offset = TimeSpan.FromMinutes(BitConverter.ToInt16(data, length - 2));
                    return new DateTimeOffset(utc.Add(offset), offset);
                }
                case Decimal:
                case Numeric:
                case DecimalN:
                case NumericN:
                    return DecodeDecimal(data, scale);
                default:
                    throw new NotSupportedException($"The TDS data type 0x{type:X2} is not supported.");
            }
        }

        private static decimal DecodeDecimal(byte[] data, byte scale)
        {
            var magnitude = new BigInteger(data.AsSpan(1), isUnsigned: true, isBigEndian: false);
            while (magnitude > new BigInteger(decimal.MaxValue) && scale > 0)
            {
                magnitude /= 10;
                scale--;
            }
            while (scale > 28)
            {
                magnitude /= 10;
                scale--;
            }
            var bytes = magnitude.ToByteArray(isUnsigned: true, isBigEndian: false);
            var words = new int[3];
            for (var i = 0; i < bytes.Length && i < 12; i++)
                words[i / 4] |= bytes[i] << (8 * (i % 4));
            return new decimal(words[0], words[1], words[2], data[0] == 0, scale);
        }

        private static object ReadVariant(TdsReader reader)
        {
            var length = reader.Int32();
            if (length == 0)
                return DBNull.Value;
            var end = reader.Position + length;
            var baseType = reader.Byte();
            var propertyCount = reader.Byte();
            var properties = reader.Bytes(propertyCount);
            var data = reader.Bytes(end - reader.Position);
            switch (baseType)
            {
                case NVarChar:
                case NChar:
                    return Encoding.Unicode.GetString(data);
                // For a character base type, the properties hold a collation that is not used
                // here, so the data is always decoded as UTF-16 or code page 1252. SQL Server
                // decodes by that collation's code page.
                case BigVarChar:
                case BigChar:
                    return Ansi.GetString(data);
                case BigVarBinary:
                case BigBinary:
                    return data;
                case Time:
                case DateTime2:
                case DateTimeOffset:
                    return DecodeFixed(baseType, data.Length, properties[0], data);
                case Decimal:
                case Numeric:
                case DecimalN:
                case NumericN:
                    return DecodeDecimal(data, properties[1]);
                default:
                    return DecodeFixed(baseType, data.Length, 0, data);
            }
        }

        /// <summary>A table-valued parameter: its columns' metadata, then its rows; null when the client sent no metadata.</summary>
        private static object ReadTable(TdsReader reader, TdsTypeInfo info)
        {
            var table = new TableValue { TypeName = info.TypeName };
            var count = reader.UInt16();
            if (count == 0xFFFF)
            {
                reader.Byte(); // TVP_END_TOKEN
                return DBNull.Value;
            }
            var types = new List<TdsTypeInfo>();
            var defaults = new List<bool>();
            for (var i = 0; i < count; i++)
            {
                reader.Int32(); // UserType
                var flags = reader.UInt16();
                var type = ReadTypeInfo(reader);
                var name = reader.BVarChar();
                var column = ToColumnInfo(type, name);
                column.Nullable = (flags & 0x01) != 0;
                column.Identity = (flags & 0x10) != 0;
                table.Columns.Add(column);
                types.Add(type);
                defaults.Add((flags & 0x200) != 0);
            }
            while (true)
            {
                var token = reader.Byte();
                if (token == 0x00)
                    break;
                if (token == 0x10) // TVP_ORDER_UNIQUE
                    reader.Skip(reader.UInt16() * 3);
                else if (token == 0x11) // TVP_COLUMN_ORDERING
                    reader.Skip(reader.UInt16() * 2);
                else
                    throw new InvalidDataException($"Unexpected token 0x{token:X2} in the metadata of a table-valued parameter.");
            }
            while (true)
            {
                var token = reader.Byte();
                if (token == 0x00)
                    break;
                if (token != 0x01)
                    throw new InvalidDataException($"Unexpected token 0x{token:X2} in the rows of a table-valued parameter.");
                var row = new object[count];
                for (var i = 0; i < count; i++)
                    row[i] = defaults[i] ? DBNull.Value : ReadValue(reader, types[i]);
                table.Rows.Add(row);
            }
            return table;
        }
    }
}
