/*
 * Tests a later build of the bridge: its command line, its failure path when the library cannot be
 * found, its log rotation, and the order in which the library's folder is looked up from the
 * config file and the registry. A static constructor prepares the harness and points the
 * in-process log at one file for the whole class, while the instance constructor rewrites the
 * registry before every test. Two ways of running are used: Start drives a bridge window inside
 * the test process, and StartProgram copies the built program to a fresh folder, edits its config
 * and runs it under mono with its own config home, so logging and config lookups happen as in a
 * real start.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LORLANIX.Bridge3M;
using LORLANIX.Tests;
using Microsoft.Win32;
using Xunit;

namespace LORLANIX.Bridge.Tests
{
    [Collection("Bridge window")]
    public partial class BridgeTests
    {
        /// <summary>
        /// Shared by the whole class; the failure test reads it after its starts to find the logged
        /// exceptions.
        /// </summary>
        static readonly string LogFile = Path.Combine(BridgeHarness.Work, "inprocess.log");

        static BridgeTests()
        {
            BridgeHarness.Init();
            // Runs once per class, so all in-process starts append to this same log file.
            Log.Initialize(LogFile);
        }

        public BridgeTests()
        {
            SetRegistry(@"SOFTWARE\3M\HIS\Interface", "Cfint32DllPath", Path.Combine(BridgeHarness.StubFolder, "cfint32.dll"));
        }

        static void SetRegistry(string key, string name, string value)
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\3M", false);
            // Both the plain key and the WOW6432Node tree are cleared, so a lookup sees only the
            // key written here.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\WOW6432Node", false);
            if (key != null)
            {
                RegistryKey created = Registry.LocalMachine.CreateSubKey(key);
                created.SetValue(name, value);
                // Flush pushes the value into the registry store at once, before a program started
                // next looks it up.
                created.Flush();
            }
        }

        /// <summary>
        /// Starts the program itself, from a copy whose config names the given CodeFind folder,
        /// and tells whether it closed by itself within the given time.
        /// </summary>
        static bool StartProgram(string appData, string codeFindPath, string request, string output, int seconds = 30)
        {
            // A GUID in the folder name gives each start its own copy, so one test's config edit
            // reaches no other start.
            string program = Path.Combine(BridgeHarness.Work, "program-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(program);
            foreach (string file in Directory.GetFiles(BridgeHarness.StubFolder))
            {
                string name = Path.GetFileName(file);
                // Only files whose names start with one of these four prefixes are copied;
                // anything else in the stub folder stays behind.
                if (name.StartsWith("LORLANIXBridge3M003") || name.StartsWith("System.") || name.StartsWith("cfint") || name.StartsWith("libkernel32"))
                    File.Copy(file, Path.Combine(program, name));
            }
            string config = Path.Combine(program, "LORLANIXBridge3M003.exe.config");
            // The config must hold the CodeFindPath entry with an empty value exactly as written
            // here; otherwise Replace changes nothing and the setting stays empty.
            File.WriteAllText(config, File.ReadAllText(config).Replace("key=\"CodeFindPath\" value=\"\"", "key=\"CodeFindPath\" value=\"" + codeFindPath + "\""));

            var start = new ProcessStartInfo("mono", $"\"{Path.Combine(program, "LORLANIXBridge3M003.exe")}\" TYPE=1 INTERFACE={request} BATCHOUT={output}")
            {
                UseShellExecute = false,
                WorkingDirectory = BridgeHarness.Work,
            };
            // Pointing XDG_CONFIG_HOME at the test's folder puts the program's logs under appData,
            // where the log test looks for them.
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = appData;
            using (Process process = Process.Start(start))
            {
                // A program still running after the limit is killed and reported as not having
                // closed itself.
                bool exited = process.WaitForExit(seconds * 1000);
                if (!exited) process.Kill();
                return exited;
            }
        }

        static BridgeHarness.Outcome Start(string request, string output, int seconds = 5)
        {
            var session = new Session();
            // Always TYPE=1, which the command-line test shows parsing as Running.
            session.Initialize("\"C:\\WinRecs\\LORLANIXBridge3M.exe\" TYPE=1 INTERFACE=" + request + " BATCHOUT=" + output);
            return BridgeHarness.Run(new fBridge(session), seconds);
        }

        /// <summary>A folder holding only the named files, each an empty file.</summary>
        static string Folder(string name, params string[] files)
        {
            string folder = Path.Combine(BridgeHarness.Work, name);
            Directory.CreateDirectory(folder);
            // Each file is empty; the tests use only whether a file of that name exists.
            foreach (string file in files) File.WriteAllText(Path.Combine(folder, file), "");
            return folder;
        }

        [Fact]
        public void CommandLineGivesRequestAndOutputFiles()
        {
            var session = new Session();
            session.Initialize("\"C:\\WinRecs\\LORLANIXBridge3M.exe\" TYPE=1 INTERFACE=C:\\Temp\\abc.inw3 BATCHOUT=C:\\Temp\\out.txt");

            Assert.Equal("C:\\Temp\\abc.inw3", session.WinRecsFileName);
            Assert.Equal("C:\\Temp\\out.txt", session.ThreeMFileName);
            Assert.Equal(eBridgeType.Running, session.BridgeType);

            // An unquoted path with nothing after it gives no files and the default type.
            session.Initialize("C:\\WinRecs\\LORLANIXBridge3M.exe");
            Assert.Equal("", session.WinRecsFileName);
            Assert.Equal(eBridgeType.Close, session.BridgeType);
        }

        [Fact]
        public void CodeFinderNotLoadableShowsErrorStaysOpenAndLogs()
        {
            string request = BridgeHarness.File("fail.inw3", "ERR:0\nA\n");
            string output = BridgeHarness.File("fail.out");

            // Three failing cases: no registry key at all, a key naming a file that is not the
            // library (the folder holds only cfint32.dll.txt), and a valid key with a request path
            // that names no existing file.
            SetRegistry(null, null, null);
            var noFolder = Start(request, output, 2);
            SetRegistry(@"SOFTWARE\3M\HIS\Interface", "Cfint32DllPath", Path.Combine(Folder("no-dll", "cfint32.dll.txt"), "cfint32.dll.txt"));
            var noDll = Start(request, output, 2);
            SetRegistry(@"SOFTWARE\3M\HIS\Interface", "Cfint32DllPath", Path.Combine(BridgeHarness.StubFolder, "cfint32.dll"));
            var noRequest = Start(BridgeHarness.File("missing.inw3"), output, 2);

            foreach (var outcome in new[] { noFolder, noDll, noRequest })
            {
                Assert.False(outcome.ClosedItself);
                Assert.Contains("CodeFinder failed to load", outcome.ShownAtEnd);
            }
            Assert.False(File.Exists(output));
            // The log file is shared by the class, so these lines may come from any of the three
            // starts.
            string log = File.ReadAllText(LogFile);
            Assert.Contains("EXCEPTION Unable to locate 3M CodeFind.", log);
            Assert.Contains("System.Exception: No File Found", log);
        }

        [Fact]
        public void EachStartWritesOneLogAndKeepsTheNewestTen()
        {
            string appData = Path.Combine(BridgeHarness.Work, "start-appdata");
            string logs = Path.Combine(appData, "LORLANIX", "Bridge3M", "logs");
            Directory.CreateDirectory(logs);
            // Eleven old logs whose names sort by day, one through eleven.
            for (int day = 1; day <= 11; day++)
                File.WriteAllText(Path.Combine(logs, $"bridge3m-201901{day:00}-120000.log"), "old");
            string request = BridgeHarness.File("start.inw3", "ERR:0\nA\n");
            string output = BridgeHarness.File("start.out");

            // An empty CodeFindPath leaves the lookup to the registry key set by the constructor;
            // the program must exit by itself within 30 seconds.
            Assert.True(StartProgram(appData, "", request, output));

            string[] names = Directory.GetFiles(logs).Select(Path.GetFileName).OrderBy(n => n).ToArray();
            // Eleven old logs plus one new make twelve; keeping ten drops the two oldest, so the
            // first name left is the third old log, and names[9], last by name, holds the new
            // log's header.
            Assert.Equal(10, names.Length);
            Assert.Equal("bridge3m-20190103-120000.log", names[0]);
            string log = File.ReadAllText(Path.Combine(logs, names[9]));
            Assert.Contains("NORMAL    3M Bridge Log File - Version", log);
            Assert.Contains("PELDERIO Bridge is 64 bit: True", log);
            Assert.Contains("NORMAL    3M Bridge is running as a 64 bit process", log);
            // The registry names cfint32.dll, yet a 64-bit process reports cfint64.dll from the
            // same folder.
            Assert.Contains("NORMAL    DllPath: " + Path.Combine(BridgeHarness.StubFolder, "cfint64.dll"), log);
            Assert.True(File.Exists(output));
        }

        [Fact]
        public void CodeFindIsLookedUpInConfigThenRegistryInOrder()
        {
            // Each folder holds only the empty files named, so the DllPath that comes back shows
            // which source and which file the lookup took.
            string plain = Folder("plain", "cfint64.dll", "CodeFind.exe");
            string wow = Folder("wow", "cfint64.dll", "cfint32.dll");
            string only32 = Folder("only32", "cfint32.dll");

            // The config setting wins over the registry (here naming a folder without the stand-in).
            string output = BridgeHarness.File("config.out");
            string request = BridgeHarness.File("config.inw3", "ERR:0\n");
            string appData = Path.Combine(BridgeHarness.Work, "config-appdata");
            // The config names a folder without cfint64.dll, so the program is killed after three
            // seconds and writes no output, though the registry still names a working folder.
            Assert.False(StartProgram(appData, Folder("config", "cfint64.dll.txt"), request, output, 3));
            Assert.False(File.Exists(output));
            // The same appData is reused; with the config pointing at the stub folder, the program
            // closes and writes its output.
            Assert.True(StartProgram(appData, BridgeHarness.StubFolder, request, output));
            Assert.True(File.Exists(output));

            // Without the plain key, the WOW6432Node key is read.
            SetRegistry(@"SOFTWARE\WOW6432Node\3M\HIS\Interface", "CfintDllPath", Path.Combine(wow, "cfint32.dll"));
            // Here the value is named CfintDllPath rather than Cfint32DllPath, and the result is
            // the 64-bit file beside the named one.
            Assert.Equal(Path.Combine(wow, "cfint64.dll"), CodeFinder.Initialize().DllPath);

            // CodeFindExe comes before Cfint32DllPath, and a value naming a missing file is passed over.
            SetRegistry(@"SOFTWARE\3M\HIS\Interface", "Cfint32DllPath", Path.Combine(wow, "cfint32.dll"));
            // CreateSubKey opens the key SetRegistry just made, so CodeFindExe sits beside
            // Cfint32DllPath.
            RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\3M\HIS\Interface");
            key.SetValue("CodeFindExe", Path.Combine(plain, "CodeFind.exe"));
            Assert.Equal(Path.Combine(plain, "cfint64.dll"), CodeFinder.Initialize().DllPath);
            key.SetValue("CodeFindExe", Path.Combine(plain, "missing.exe"));
            // With CodeFindExe naming a missing file, the lookup moves on to Cfint32DllPath and
            // takes cfint64.dll from its folder.
            Assert.Equal(Path.Combine(wow, "cfint64.dll"), CodeFinder.Initialize().DllPath);

            // A 64-bit process takes cfint64.dll, so a folder with only cfint32.dll gives none.
            Assert.True(Environment.Is64BitProcess);
            Assert.IsType<CodeFinder64Bit>(CodeFinder.Initialize());
            SetRegistry(@"SOFTWARE\3M\HIS\Interface", "Cfint32DllPath", Path.Combine(only32, "cfint32.dll"));
            // only32 has no cfint64.dll, so Initialize returns null rather than falling back to
            // the 32-bit file.
            Assert.Null(CodeFinder.Initialize());
        }
    }
}
