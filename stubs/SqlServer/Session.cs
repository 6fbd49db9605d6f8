// One client connection of the SQL Server stand-in: TDS packets in, SQLite work, TDS tokens out.
using System.Data;
using System.Globalization;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

class Session
{
    const int PacketSize = 4096;
    readonly TcpClient client;
    readonly NetworkStream stream;
    readonly SqliteConnection db;
    readonly Translator translator;
    bool fmtOnly, browseTable;

    public Session(TcpClient client, string connectionString, Translator translator)
    {
        this.client = client;
        stream = client.GetStream();
        this.translator = translator;
        db = new SqliteConnection(connectionString);
        db.Open();
        using var pragma = db.CreateCommand();
        pragma.CommandText = "PRAGMA busy_timeout = 10000";
        pragma.ExecuteNonQuery();
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, message) = ReadMessage();
                if (message == null) break;
                switch (type)
                {
                    case 0x12: PreLogin(); break;
                    case 0x10: Login(message); break;
                    case 0x01: Batch(message); break;
                    case 0x03: Rpc(message); break;
                    // An attention gets its acknowledging DONE, but nothing is cancelled, because
                    // each request has already been answered in full before the next message is
                    // read.
                    case 0x06: Send(new Tokens().Done(0x20, 0, false)); break;
                    default: Send(new Tokens().Error($"Unsupported TDS message type {type}.").Done(0x02, 0, false)); break;
                }
            }
        }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally
        {
            db.Dispose();
            client.Close();
        }
    }

    (byte, byte[]) ReadMessage()
    {
        var body = new MemoryStream();
        byte type = 0;
        while (true)
        {
            var header = ReadExactly(8);
            if (header == null) return (0, null);
            type = header[0];
            // RESETCONNECTION / RESETCONNECTIONSKIPTRAN on a message's first packet: a pooled
            // connection handed out again starts from the login's SET options.
            if (body.Length == 0 && (header[1] & 0x18) != 0) fmtOnly = browseTable = false;
            int length = (header[2] << 8) | header[3];
            var payload = ReadExactly(length - 8);
            if (payload == null) return (0, null);
            body.Write(payload);
            if ((header[1] & 0x01) != 0) return (type, body.ToArray());
        }
    }

    byte[] ReadExactly(int count)
    {
        var buffer = new byte[count];
        int read = 0;
        while (read < count)
        {
            int n = stream.Read(buffer, read, count - read);
            if (n == 0) return null;
            read += n;
        }
        return buffer;
    }

    void Send(Tokens tokens, byte type = 0x04)
    {
        var data = tokens.ToArray();
        int offset = 0;
        byte packet = 1;
        do
        {
            int chunk = Math.Min(PacketSize - 8, data.Length - offset);
            bool last = offset + chunk >= data.Length;
            var header = new byte[] { type, (byte)(last ? 1 : 0), (byte)((chunk + 8) >> 8), (byte)(chunk + 8), 0, 0, packet++, 0 };
            stream.Write(header);
            stream.Write(data, offset, chunk);
            offset += chunk;
        } while (offset < data.Length);
        stream.Flush();
    }

    void PreLogin()
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS (off), terminator.
        var options = new (byte Type, byte[] Data)[]
        {
            (0x00, new byte[] { 16, 0, 0, 0, 0, 0 }),
            (0x01, new byte[] { 0x02 }),
            (0x02, new byte[] { 0x00 }),
            (0x03, new byte[] { 0, 0, 0, 0 }),
            (0x04, new byte[] { 0x00 }),
        };
        // ENCRYPTION is answered as not supported, so the login and every later packet travel
        // unencrypted, whereas SQL Server can negotiate TLS at this point.
        var tokens = new Tokens();
        int offset = options.Length * 5 + 1;
        foreach (var (optionType, data) in options)
        {
            tokens.Byte(optionType).UShortBE(offset).UShortBE(data.Length);
            offset += data.Length;
        }
        tokens.Byte(0xFF);
        foreach (var (_, data) in options) tokens.Bytes(data);
        Send(tokens);
    }

    void Login(byte[] login)
    {
        // The user name and password in LOGIN7 are never read: every login succeeds here, whereas
        // SQL Server rejects a failed login.
        int dbOffset = BitConverter.ToUInt16(login, 68), dbLength = BitConverter.ToUInt16(login, 70);
        string database = Encoding.Unicode.GetString(login, dbOffset, dbLength * 2);
        if (database.Length == 0) database = "master";
        var tokens = new Tokens()
            .EnvChange(1, database, "master")
            .EnvChangeBytes(7, new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 })
            .EnvChange(4, PacketSize.ToString(CultureInfo.InvariantCulture), PacketSize.ToString(CultureInfo.InvariantCulture))
            .LoginAck()
            .Done(0, 0, false);
        Send(tokens);
    }

    void Batch(byte[] message)
    {
        int headers = BitConverter.ToInt32(message, 0);
        string sql = Encoding.Unicode.GetString(message, headers, message.Length - headers);
        var tokens = new Tokens();
        Execute(sql, new List<SqliteParameter>(), tokens, inProc: false);
        Send(tokens);
    }

    void Rpc(byte[] message)
    {
        var reader = new TdsReader(message);
        reader.Position = BitConverter.ToInt32(message, 0);
        var tokens = new Tokens();
        string procedure;
        int nameLength = reader.UShort();
        if (nameLength == 0xFFFF) procedure = reader.UShort() == 10 ? "sp_executesql" : "unknown";
        else procedure = reader.Unicode(nameLength);
        reader.UShort();
        var parameters = new List<(string Name, object Value)>();
        while (reader.Position < message.Length)
        {
            string name = reader.Unicode(reader.Byte());
            reader.Byte();
            parameters.Add((name, reader.TypedValue()));
        }
        // Only sp_executesql is run; any other procedure, which SQL Server would execute, gets the
        // not-found error.
        if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || parameters.Count == 0)
        {
            tokens.Error($"Could not find stored procedure '{procedure}'.").DoneProc(0x02, 0);
            Send(tokens);
            return;
        }
        // The parameter declarations in the second argument are dropped, so each value keeps the
        // type TypedValue gave it rather than the declared one.
        var sqliteParameters = parameters.Skip(2).Select(p => new SqliteParameter(p.Name, p.Value ?? DBNull.Value)).ToList();
        Execute(Convert.ToString(parameters[0].Value), sqliteParameters, tokens, inProc: true);
        tokens.ReturnStatus(0).DoneProc(0, 0);
        Send(tokens);
    }

    static readonly System.Text.RegularExpressions.Regex SetOption = new(@"\bSET\s+(FMTONLY|NO_BROWSETABLE)\s+(ON|OFF)\s*;?", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

    /// <summary>Runs each statement of the text; stops at the first error, which goes back as an ERROR token.</summary>
    void Execute(string sql, List<SqliteParameter> parameters, Tokens tokens, bool inProc)
    {
        if (Environment.GetEnvironmentVariable("SQLSTANDIN_LOG") is string log) File.AppendAllText(log, sql + Environment.NewLine);
        sql = SetOption.Replace(sql, m => ";" + m.Value.TrimEnd(';') + ";");
        var statements = Translator.SplitStatements(sql);
        if (statements.Count == 0) { tokens.Done(0, 0, inProc); return; }
        foreach (string statement in statements)
        {
            try
            {
                var option = SetOption.Match(statement);
                if (option.Success)
                {
                    bool on = option.Groups[2].Value.Equals("ON", StringComparison.OrdinalIgnoreCase);
                    if (option.Groups[1].Value.Equals("FMTONLY", StringComparison.OrdinalIgnoreCase)) fmtOnly = on; else browseTable = on;
                }
                // Any other SET statement is answered with DONE and has no effect, unlike SQL
                // Server, which applies it.
                if (option.Success || System.Text.RegularExpressions.Regex.IsMatch(statement, @"^\s*set\s", System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                {
                    tokens.Done(0, 0, inProc);
                    continue;
                }
                using var command = db.CreateCommand();
                command.CommandText = translator.Translate(statement);
                foreach (var p in parameters) command.Parameters.Add(new SqliteParameter(p.ParameterName, p.Value));
                bool query = System.Text.RegularExpressions.Regex.IsMatch(statement, @"^\s*(select|with)\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (query) Query(command, tokens, inProc);
                else if (fmtOnly) tokens.Done(0, 0, inProc);
                else tokens.Done(0x10, command.ExecuteNonQuery(), inProc, 0xC5);
            }
            catch (SqliteException e)
            {
                // The batch ends at the first failing statement, whereas SQL Server carries on
                // after many statement-level errors.
                tokens.Error(e.Message).Done(0x02, 0, inProc);
                return;
            }
        }
    }

    void Query(SqliteCommand command, Tokens tokens, bool inProc)
    {
        using var reader = command.ExecuteReader();
        var schema = reader.GetSchemaTable();
        var rows = new List<object[]>();
        while (!fmtOnly && reader.Read())
        {
            var values = new object[reader.FieldCount];
            reader.GetValues(values);
            rows.Add(values);
        }
        var columns = new List<ColumnType>();
        for (int i = 0; i < reader.FieldCount; i++)
        {
            string declared = schema.Rows[i]["BaseColumnName"] is string ? Convert.ToString(schema.Rows[i]["DataTypeName"]) : "";
            int column = i;
            // As in SQL Server, an unaliased table.column result is named by the column alone, and
            // a name met twice through a parenthesized join keeps its name (SQLite adds ":1").
            string name = System.Text.RegularExpressions.Regex.Replace(reader.GetName(i), @"^(?:[\w\[\]]+\.)?\[?(\w+)\]?(?::\d+)?$", "$1");
            columns.Add(ColumnType.From(name, declared, rows.Select(r => r[column])));
        }
        tokens.ColMetadata(columns);
        if (browseTable)
        {
            var tables = new List<string>();
            var info = new List<(int Table, bool Key, bool Expression, string BaseName)>();
            foreach (DataRow row in schema.Rows)
            {
                string table = row["BaseTableName"] as string, column = row["BaseColumnName"] as string;
                if (string.IsNullOrEmpty(table) || string.IsNullOrEmpty(column)) { info.Add((0, false, true, null)); continue; }
                if (!tables.Contains(table, StringComparer.OrdinalIgnoreCase)) tables.Add(table);
                int number = tables.FindIndex(t => t.Equals(table, StringComparison.OrdinalIgnoreCase)) + 1;
                info.Add((number, row["IsKey"] is bool key && key, false, column));
            }
            tokens.TabName(tables).ColInfo(info, columns.Select(c => c.Name).ToList());
        }
        foreach (var row in rows) tokens.Row(columns, row);
        tokens.Done(0x10, rows.Count, inProc);
    }
}
