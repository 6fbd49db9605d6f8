// Stand-in for Microsoft SQL Server, which cannot be had here: a small TDS 7.4 server that answers
// System.Data.SqlClient and hands the SQL to SQLite through Microsoft.Data.Sqlite.
//
//   SqlServerStandIn --port 14330 --database mdas.db [--schema schema.sql] [--data data.sql ...]
//
// Listens on 127.0.0.1 only. The schema and data files (T-SQL) are loaded when the database file
// is new. Every catalogue name a client asks for is served from the one database file.
// It speaks PRELOGIN (no encryption), LOGIN7, SQL batches, and RPC sp_executesql with typed
// parameters; results go back with column types taken from the declared column types, row
// counts, TABNAME / COLINFO key information when NO_BROWSETABLE is on (for SqlCommandBuilder),
// and errors as ERROR tokens. The T-SQL that SQLite does not take as it is gets translated
// (see Translator.cs). With SQLSTANDIN_LOG=<file> every SQL text received is appended to the file.
using System.Net;
using System.Net.Sockets;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

static class Program
{
    static int Main(string[] args)
    {
        int port = 14330;
        string database = null, schema = null;
        var data = new List<string>();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--port": port = int.Parse(args[i + 1]); break;
                case "--database": database = args[i + 1]; break;
                case "--schema": schema = args[i + 1]; break;
                case "--data": data.Add(args[i + 1]); break;
                default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
            }
        }
        if (database == null)
        {
            Console.Error.WriteLine("usage: SqlServerStandIn --port N --database FILE [--schema FILE] [--data FILE ...]");
            return 2;
        }

        bool created = !File.Exists(database);
        string connectionString = new SqliteConnectionStringBuilder { DataSource = database, Pooling = false }.ToString();
        using (var connection = new SqliteConnection(connectionString))
        {
            connection.Open();
            if (created)
            {
                if (schema != null) Load(connection, File.ReadAllText(schema), ddl: true);
                foreach (var file in data) Load(connection, File.ReadAllText(file), ddl: false);
            }
        }
        var translator = Translator.FromDatabase(connectionString);

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"listening on 127.0.0.1:{port}");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            var session = new Session(client, connectionString, translator);
            new Thread(session.Run) { IsBackground = true }.Start();
        }
    }

    /// <summary>Runs a T-SQL script (statements split at ';'), translated for SQLite.</summary>
    static void Load(SqliteConnection connection, string script, bool ddl)
    {
        var translator = new Translator(new HashSet<string>(StringComparer.OrdinalIgnoreCase));
        using var transaction = connection.BeginTransaction();
        foreach (var statement in Translator.SplitStatements(script))
        {
            using var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = ddl ? Translator.TranslateDdl(statement) : translator.Translate(statement);
            command.ExecuteNonQuery();
        }
        transaction.Commit();
    }
}
