/*
 * Tests how the bridge reads its command line and how its window reacts to a request, with the
 * registry pointing at the cfint32.dll in the harness's stub folder. The constructor runs before
 * every test, so each test starts from the registry value written by SetCodeFinder, and a test
 * that changes it restores it before its next start. Start builds a session from a command line
 * and hands a bridge window to BridgeHarness.Run, whose Outcome tells whether the window closed
 * itself and what it showed last.
 */
using System.IO;
using LORLANIX.Bridge3M;
using LORLANIX.Tests;
using Microsoft.Win32;
using Xunit;

namespace LORLANIX.Bridge.Tests
{
    [Collection("Bridge window")]
    public partial class BridgeTests
    {
        public BridgeTests()
        {
            BridgeHarness.Init();
            // xUnit makes a new instance for each test, so this resets the registry key before
            // every test.
            SetCodeFinder(Path.Combine(BridgeHarness.StubFolder, "cfint32.dll"));
        }

        static void SetCodeFinder(string dllPath)
        {
            // The whole tree is deleted first, with a missing tree not treated as an error, so a
            // null path leaves no key at all rather than an old value.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\3M", false);
            if (dllPath != null)
                Registry.LocalMachine.CreateSubKey(@"SOFTWARE\3M\HIS\Interface").SetValue("Cfint32DllPath", dllPath);
        }

        /// <summary>Starts the Bridge as WinRecs does: exe path first, then the three keywords.</summary>
        static BridgeHarness.Outcome Start(string request, string output, int seconds = 5, int type = 0)
        {
            var session = new cSession();
            // The quoted exe path comes first, then TYPE, INTERFACE and BATCHOUT; type 0 is the
            // default here, while TYPE=1 parses as Running.
            session.Initialize("\"C:\\WinRecs\\LORLANIXBridge3M.exe\" TYPE=" + type + " INTERFACE=" + request + " BATCHOUT=" + output);
            return BridgeHarness.Run(new fBridge(session), seconds);
        }

        [Fact]
        public void CommandLineGivesRequestAndOutputFiles()
        {
            var session = new cSession();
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
        public void RunningTypeWritesTheReplyAndStaysOpen()
        {
            string request = BridgeHarness.File("running.inw3", "ERR:0\nA01\n");
            string output = BridgeHarness.File("running.out");

            // TYPE=1 with a two-second limit; the window is expected to still be open when the
            // time runs out.
            var outcome = Start(request, output, 2, 1);

            Assert.False(outcome.ClosedItself);
            Assert.Contains("CodeFinder is ready for next session", outcome.ShownAtEnd);
            // The request's LF line endings come back as CRLF in the output file.
            Assert.Equal("ERR:0\r\nA01\r\n", File.ReadAllText(output));
        }

        [Fact]
        public void CodeFinderNotLoadableShowsErrorAndStaysOpen()
        {
            string output = BridgeHarness.File("fail.out");

            // With no registry key the library cannot be found; the key is put back before the
            // second start, whose request path names no existing file.
            SetCodeFinder(null);
            var noKey = Start(BridgeHarness.File("fail.inw3", "ERR:0\nA\n"), output, 2);
            SetCodeFinder(Path.Combine(BridgeHarness.StubFolder, "cfint32.dll"));
            var noRequest = Start(BridgeHarness.File("missing.inw3"), output, 2);

            foreach (var outcome in new[] { noKey, noRequest })
            {
                Assert.False(outcome.ClosedItself);
                Assert.Contains("CodeFinder failed to load", outcome.ShownAtEnd);
            }
            // Neither failed start may write the output file.
            Assert.False(File.Exists(output));
        }
    }
}
