/*
 * Starts a separate server process that speaks to SqlClient on a free loopback port, with a new
 * database file built from the schema, the reference data and the test data, and wires the data
 * access, security and process objects to it as a host application does. The constructor blocks
 * until the server writes its first line and throws unless that line starts with "listening". Open
 * returns a Host whose counters track events raised by the data access object, Query and Scalar
 * read tables through SqlClient for checks, and Dispose stops the server and removes its folder.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using LORLANIX.MDAS.Business_Logic;
using LORLANIX.MDAS.Data_Access;
using LORLANIX.MDAS.Security;

namespace LORLANIX.MDAS.Tests
{
    /// <summary>
    /// The SQL Server stand-in on 127.0.0.1, started on a fresh database made from the MDAS schema,
    /// its reference data and the test data.
    /// </summary>
    public sealed class MdasDatabase : IDisposable
    {
        readonly Process server;
        /// <summary>
        /// A GUID in the folder name keeps each fixture's database file apart.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "mdas-tests-" + Guid.NewGuid().ToString("N"));

        public MdasDatabase()
        {
            Directory.CreateDirectory(folder);
            // Binding to port 0 lets the OS pick a free port, which is read and then released for
            // the server to take.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            string database = Path.Combine(Root, "002_LORLANIXMDAS", "database");
            var start = new ProcessStartInfo("dotnet",
                $"\"{Path.Combine(Root, "stubs", "SqlServer", "bin", "Debug", "net10.0", "SqlServerStandIn.dll")}\" --port {Port} " +
                $"--database \"{Path.Combine(folder, "mdas.db")}\" --schema \"{Path.Combine(database, "schema.sql")}\" " +
                $"--data \"{Path.Combine(database, "reference-data.sql")}\" --data \"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestData.sql")}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            server = Process.Start(start);
            // ReadLine blocks until the server writes its first line.
            string line = server.StandardOutput.ReadLine();
            if (line == null || !line.StartsWith("listening"))
                throw new InvalidOperationException("The SQL Server stand-in did not start.");
        }

        public int Port { get; }
        public string Server => "127.0.0.1," + Port;

        public static string Root
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "LORLANIX.slnx"))) dir = dir.Parent;
                return dir.FullName;
            }
        }

        /// <summary>Joins the data access, security and process objects as a host does.</summary>
        public Host Open(string user = "admin", string application = "1", string userCode = null)
        {
            var host = new Host { Connection = new DataConnection() };
            // DCInitialize's result is kept in Error rather than thrown, so a test can check it.
            host.Error = host.Connection.DCInitialize("mdas", Server);
            host.Data = new MainDataAccess();
            // UserID changes only when a code is given, and it is set before DAInitilize runs.
            if (userCode != null) host.Data.UserID = userCode;
            host.Data.DAInitilize(host.Connection);
            host.Data.LoadUser(user, "secret");
            host.Security = new MainSecurity { ControlDataStorage = host.Data };
            host.Process = new MDASProcess { ControlDataStorage = host.Data, ControlSecurity = host.Security };
            // The counters let a test count raised events, as the barcode test does with
            // NewRecordLoads.
            host.Data.FieldStateChange += (s, e) => host.StateChanges++;
            host.Data.NewRecordLoad += (s, e) => host.NewRecordLoads++;
            // ApplicationID is set last, after the user is loaded; passing null keeps whatever
            // value the object already holds.
            if (application != null) host.Data.ApplicationID = application;
            return host;
        }

        /// <summary>Reads rows straight from the database, to check what was written.</summary>
        public DataTable Query(string sql)
        {
            // Each query opens its own connection; Fill opens and closes it.
            using (var connection = new SqlConnection($"Data Source={Server};Initial Catalog=mdas;User ID=test;Password=test"))
            using (var adapter = new SqlDataAdapter(sql, connection))
            {
                var table = new DataTable();
                adapter.Fill(table);
                return table;
            }
        }

        public object Scalar(string sql)
        {
            var table = Query(sql);
            // Null when the query returns no rows, else the first column of the first row.
            return table.Rows.Count == 0 ? null : table.Rows[0][0];
        }

        public void Dispose()
        {
            // Kill throws InvalidOperationException when the process has already exited; that, and
            // an IOException while deleting, are swallowed so Dispose finishes.
            try { server.Kill(); server.WaitForExit(5000); } catch (InvalidOperationException) { }
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }
    }

    public class Host
    {
        public string Error;
        public DataConnection Connection;
        public MainDataAccess Data;
        public MainSecurity Security;
        public MDASProcess Process;
        public int StateChanges;
        public int NewRecordLoads;

        /// <summary>Loads a record as the screens do.</summary>
        public DataView Load(string record)
        {
            // CurrentRecord is set before LoadRecordData, and RecordLoadingIsComplete follows it,
            // so a record is loaded fully before Load returns.
            Data.CurrentRecord = record;
            var view = Data.LoadRecordData();
            Data.RecordLoadingIsComplete();
            return view;
        }
    }

    public static class Ids
    {
        public const string A = "aaaaaaaa-0000-0000-0000-000000000001";
        public const string B = "aaaaaaaa-0000-0000-0000-000000000002";
        public const string C = "aaaaaaaa-0000-0000-0000-000000000003";
        public const string D = "aaaaaaaa-0000-0000-0000-000000000004";
        public const string E = "aaaaaaaa-0000-0000-0000-000000000005";
        public const string ScanGroup = "bbbbbbbb-0000-0000-0000-000000000001";
        public const string Scan = "dddddddd-0000-0000-0000-000000000001";
    }
}
