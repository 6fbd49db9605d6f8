// TDS encoding for the SQL Server stand-in: reading RPC parameter values, writing result tokens.
using System.Globalization;
using System.Text;

namespace SqlServerStandIn;

/// <summary>Reads the typed parameter values of an RPC request.</summary>
class TdsReader
{
    readonly byte[] data;
    public int Position;

    public TdsReader(byte[] data) { this.data = data; }

    public byte Byte() => data[Position++];
    public int UShort() { int v = BitConverter.ToUInt16(data, Position); Position += 2; return v; }
    public int Int() { int v = BitConverter.ToInt32(data, Position); Position += 4; return v; }
    public byte[] Bytes(int count) { var v = data.AsSpan(Position, count).ToArray(); Position += count; return v; }
    public string Unicode(int chars) { var v = Encoding.Unicode.GetString(data, Position, chars * 2); Position += chars * 2; return v; }

    /// <summary>TYPE_INFO then the value, as a value SQLite stores (dates as text, GUIDs as text).</summary>
    public object TypedValue()
    {
        byte type = Byte();
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24:
            {
                Byte();
                int length = Byte();
                if (length == 0) return null;
                var value = Bytes(length);
                return type switch
                {
                    0x26 => length switch { 1 => value[0], 2 => BitConverter.ToInt16(value), 4 => BitConverter.ToInt32(value), _ => BitConverter.ToInt64(value) },
                    0x68 => (long)value[0],
                    0x6D => length == 4 ? BitConverter.ToSingle(value) : BitConverter.ToDouble(value),
                    0x6F => DateTimeValue(value),
                    _ => new Guid(value).ToString(),
                };
            }
            case 0xA5: case 0xAD: case 0xA7: case 0xAF: case 0xE7: case 0xEF:
            {
                int maxLength = UShort();
                bool text = type != 0xA5 && type != 0xAD;
                // The five collation bytes are skipped, so varchar text is always read as Latin-1
                // whatever code page the collation names, unlike SQL Server.
                if (text) Bytes(5);
                byte[] value;
                if (maxLength == 0xFFFF) value = Plp();
                else
                {
                    int length = UShort();
                    value = length == 0xFFFF ? null : Bytes(length);
                }
                if (value == null) return null;
                if (!text) return value;
                return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(value) : Encoding.Latin1.GetString(value);
            }
            // Other parameter types, such as decimal, datetime2 or date, throw here. The session
            // logs the exception and closes the connection, whereas SQL Server accepts them.
            default:
                throw new NotSupportedException($"TDS parameter type 0x{type:X2} is not supported.");
        }
    }

    byte[] Plp()
    {
        ulong total = BitConverter.ToUInt64(Bytes(8));
        if (total == ulong.MaxValue) return null;
        var value = new MemoryStream();
        while (true)
        {
            int chunk = Int();
            if (chunk == 0) return value.ToArray();
            value.Write(Bytes(chunk));
        }
    }

    static readonly DateTime Epoch = new DateTime(1900, 1, 1);

    static string DateTimeValue(byte[] value)
    {
        var date = Epoch.AddDays(BitConverter.ToInt32(value, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(value, 4) * 10 / 3.0));
        return date.ToString(Translator.DateFormat, CultureInfo.InvariantCulture);
    }
}

enum Kind { Int4, Int8, Bit, DateTime, Guid, NVarChar, VarBinary, Float }

/// <summary>The TDS type a result column is sent as.</summary>
class ColumnType
{
    public string Name;
    public Kind Kind;
    public int Length;   // characters for NVarChar, -1 for max

    public bool Max => Length < 0;

    public static ColumnType From(string name, string declared, IEnumerable<object> values)
    {
        string d = (declared ?? "").ToLowerInvariant();
        var column = new ColumnType { Name = name, Length = 4000 };
        // Decimal, numeric and money columns go out as 8-byte float, and date or time columns as
        // datetime, so clients read double and DateTime where SQL Server would send each column's
        // own type.
        if (d.StartsWith("bigint")) column.Kind = Kind.Int8;
        else if (d.Contains("int")) column.Kind = Kind.Int4;
        else if (d == "bit") column.Kind = Kind.Bit;
        else if (d.StartsWith("date") || d.Contains("time")) column.Kind = Kind.DateTime;
        else if (d.StartsWith("uniqueidentifier")) column.Kind = Kind.Guid;
        else if (d.Contains("binary") || d == "image" || d == "blob") { column.Kind = Kind.VarBinary; column.Length = -1; }
        else if (d.Contains("float") || d.Contains("real") || d.Contains("decimal") || d.Contains("numeric") || d.Contains("money") || d.Contains("double")) column.Kind = Kind.Float;
        else if (d.Length > 0)
        {
            column.Kind = Kind.NVarChar;
            var size = System.Text.RegularExpressions.Regex.Match(d, @"\((\d+)\)");
            column.Length = size.Success && int.Parse(size.Groups[1].Value) <= 4000 ? int.Parse(size.Groups[1].Value) : -1;
        }
        else
        {
            object sample = values.FirstOrDefault(v => v != null && v != DBNull.Value);
            column.Kind = sample switch { long => Kind.Int8, double => Kind.Float, byte[] => Kind.VarBinary, _ => Kind.NVarChar };
            if (column.Kind == Kind.VarBinary) column.Length = -1;
        }
        if (column.Kind == Kind.NVarChar && values.Any(v => v != null && v != DBNull.Value && Convert.ToString(v, CultureInfo.InvariantCulture).Length > Math.Max(column.Length, 0)))
            column.Length = -1;
        return column;
    }
}

/// <summary>Builds the tokens of a reply.</summary>
class Tokens
{
    readonly MemoryStream buffer = new MemoryStream();
    readonly List<long> dones = new List<long>();

    public Tokens Byte(byte v) { buffer.WriteByte(v); return this; }
    public Tokens Bytes(byte[] v) { buffer.Write(v); return this; }
    public Tokens UShort(int v) => Bytes(BitConverter.GetBytes((ushort)v));
    public Tokens UShortBE(int v) => Byte((byte)(v >> 8)).Byte((byte)v);
    public Tokens Int(int v) => Bytes(BitConverter.GetBytes(v));
    public Tokens Long(long v) => Bytes(BitConverter.GetBytes(v));
    public Tokens BVarChar(string s) => Byte((byte)s.Length).Bytes(Encoding.Unicode.GetBytes(s));
    public Tokens UsVarChar(string s) => UShort(s.Length).Bytes(Encoding.Unicode.GetBytes(s));

    /// <summary>Every DONE but the last says more follows.</summary>
    public byte[] ToArray()
    {
        var data = buffer.ToArray();
        for (int i = 0; i < dones.Count - 1; i++) data[dones[i] + 1] |= 0x01;
        return data;
    }

    public Tokens EnvChange(byte type, string newValue, string oldValue)
    {
        Byte(0xE3).UShort(3 + 2 * (newValue.Length + oldValue.Length)).Byte(type);
        return BVarChar(newValue).BVarChar(oldValue);
    }

    public Tokens EnvChangeBytes(byte type, byte[] value)
    {
        return Byte(0xE3).UShort(3 + value.Length).Byte(type).Byte((byte)value.Length).Bytes(value).Byte(0);
    }

    public Tokens LoginAck()
    {
        const string program = "Microsoft SQL Server";
        Byte(0xAD).UShort(1 + 4 + 1 + program.Length * 2 + 4).Byte(1).Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        return BVarChar(program).Bytes(new byte[] { 16, 0, 0, 0 });
    }

    /// <summary>End of a statement; command is 0xC1 for a SELECT (whose count is not "rows affected").</summary>
    public Tokens Done(int status, long count, bool inProc, int command = 0xC1)
    {
        dones.Add(buffer.Position);
        return Byte(inProc ? (byte)0xFF : (byte)0xFD).UShort(status).UShort(command).Long(count);
    }

    public Tokens DoneProc(int status, long count)
    {
        dones.Add(buffer.Position);
        return Byte(0xFE).UShort(status).UShort(0xE0).Long(count);
    }

    public Tokens ReturnStatus(int value) => Byte(0x79).Int(value);

    public Tokens Error(string message)
    {
        const string server = "SqlServerStandIn";
        Byte(0xAA).UShort(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4);
        Int(50000).Byte(1).Byte(16).UsVarChar(message).BVarChar(server).BVarChar("");
        return Int(1);
    }

    public Tokens ColMetadata(List<ColumnType> columns)
    {
        Byte(0x81).UShort(columns.Count);
        foreach (var c in columns)
        {
            // Every column is flagged nullable, even one declared NOT NULL, which SQL Server would
            // flag as not nullable.
            Int(0).UShort(0x0009);
            switch (c.Kind)
            {
                case Kind.Int4: Byte(0x26).Byte(4); break;
                case Kind.Int8: Byte(0x26).Byte(8); break;
                case Kind.Bit: Byte(0x68).Byte(1); break;
                case Kind.DateTime: Byte(0x6F).Byte(8); break;
                case Kind.Guid: Byte(0x24).Byte(16); break;
                case Kind.Float: Byte(0x6D).Byte(8); break;
                case Kind.VarBinary: Byte(0xA5).UShort(0xFFFF); break;
                default: Byte(0xE7).UShort(c.Max ? 0xFFFF : c.Length * 2).Bytes(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }); break;
            }
            BVarChar(c.Name);
        }
        return this;
    }

    public Tokens TabName(List<string> tables)
    {
        var body = new Tokens();
        foreach (var t in tables) body.Byte(1).UsVarChar(t);
        var bytes = body.ToArray();
        return Byte(0xA4).UShort(bytes.Length).Bytes(bytes);
    }

    public Tokens ColInfo(List<(int Table, bool Key, bool Expression, string BaseName)> columns, List<string> names)
    {
        var body = new Tokens();
        for (int i = 0; i < columns.Count; i++)
        {
            var c = columns[i];
            bool different = c.BaseName != null && !c.BaseName.Equals(names[i], StringComparison.Ordinal);
            body.Byte((byte)(i + 1)).Byte((byte)c.Table).Byte((byte)((c.Expression ? 0x04 : 0) | (c.Key ? 0x08 : 0) | (different ? 0x20 : 0)));
            if (different) body.BVarChar(c.BaseName);
        }
        var bytes = body.ToArray();
        return Byte(0xA5).UShort(bytes.Length).Bytes(bytes);
    }

    static readonly DateTime Epoch = new DateTime(1900, 1, 1);

    public Tokens Row(List<ColumnType> columns, object[] values)
    {
        Byte(0xD1);
        for (int i = 0; i < columns.Count; i++)
        {
            var c = columns[i];
            object v = values[i] == DBNull.Value ? null : values[i];
            switch (c.Kind)
            {
                case Kind.Int4:
                case Kind.Int8:
                case Kind.Bit:
                    if (v == null || !long.TryParse(Convert.ToString(v, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out long n)) { Byte(0); break; }
                    if (c.Kind == Kind.Bit) Byte(1).Byte((byte)(n != 0 ? 1 : 0));
                    else if (c.Kind == Kind.Int4) Byte(4).Int((int)n);
                    else Byte(8).Long(n);
                    break;
                case Kind.Float:
                    if (v == null) { Byte(0); break; }
                    Byte(8).Bytes(BitConverter.GetBytes(Convert.ToDouble(v, CultureInfo.InvariantCulture)));
                    break;
                case Kind.DateTime:
                    if (v == null || !Translator.TryParseDate(Convert.ToString(v, CultureInfo.InvariantCulture), out DateTime date)) { Byte(0); break; }
                    var time = date - date.Date;
                    Byte(8).Int((int)(date.Date - Epoch).TotalDays).Bytes(BitConverter.GetBytes((uint)Math.Round(time.TotalMilliseconds * 3 / 10)));
                    break;
                case Kind.Guid:
                    if (v == null || !Guid.TryParse(Convert.ToString(v), out Guid guid)) { Byte(0); break; }
                    Byte(16).Bytes(guid.ToByteArray());
                    break;
                case Kind.VarBinary:
                    Plp(v as byte[] ?? (v == null ? null : Encoding.UTF8.GetBytes(Convert.ToString(v))));
                    break;
                default:
                    var text = v == null ? null : Encoding.Unicode.GetBytes(v is byte[] b ? Encoding.UTF8.GetString(b) : Convert.ToString(v, CultureInfo.InvariantCulture));
                    if (c.Max) Plp(text);
                    else if (text == null) UShort(0xFFFF);
                    else UShort(text.Length).Bytes(text);
                    break;
            }
        }
        return this;
    }

    Tokens Plp(byte[] value)
    {
        if (value == null) return Long(-1);
        Long(value.Length);
        if (value.Length > 0) Int(value.Length).Bytes(value);
        return Int(0);
    }
}
